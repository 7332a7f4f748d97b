/*
 * Builds meshes from sprites with per-vertex colours that carry wind weights for the
 * "Sprites/Windy" shader, and shares one lazily created material for them. Meshes are cached by
 * sprite, type and shift, so equal requests share one mesh. getModifiedMesh creates a mesh on
 * first request and rebuilds it when forced or while the editor is not playing, and regenerateAll
 * rebuilds every cached mesh in place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets {
  public static class WindySpriteHelper {
    /// <summary>
    /// Cache key; equality and hash both combine sprite, type and shift.
    /// </summary>
    public struct WindySpriteData {
      public readonly Sprite sprite;
      public readonly WindySprite.Type type;
      public readonly byte shift;

      public WindySpriteData(Sprite sprite, WindySprite.Type type, byte shift) {
        this.sprite = sprite;
        this.type = type;
        this.shift = shift;
      }

      public bool Equals(WindySpriteData other) {
        return object.Equals(sprite, other.sprite) && type == other.type && shift == other.shift;
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is WindySpriteData && Equals((WindySpriteData) obj);
      }

      public override int GetHashCode() {
        unchecked {
          int hashCode = sprite != null ? sprite.GetHashCode() : 0;
          hashCode = (hashCode*397) ^ (int) type;
          hashCode = (hashCode*397) ^ shift.GetHashCode();
          return hashCode;
        }
      }
    }

    private static readonly Dictionary<WindySpriteData, Mesh> cache = new Dictionary<WindySpriteData, Mesh>();
    private static Material defaultMaterial;

    private static void generateMesh(WindySpriteData spriteData, Mesh mesh) {
      var sprite = spriteData.sprite;
      // Copies the sprite geometry, widening 2D vertices to 3D with z = 0 and triangle indices to
      // int.
      mesh.vertices = sprite.vertices.Select(v => (Vector3) v).ToArray();
      mesh.triangles = sprite.triangles.Select(t => (int) t).ToArray();
      mesh.uv = sprite.uv;

      var verts = mesh.vertices;
      var colors = new Color32[verts.Length];
      var min = sprite.bounds.min;
      float minY = min.y;
      float minX = min.x;
      // Each scale is 1/255 of the bounds, so (x - minX)/scaleX maps the left edge to 0 and the
      // right edge to 255.
      float scaleY = sprite.bounds.size.y/0xFF;
      float scaleX = sprite.bounds.size.x/0xFF;
      // Any other type leaves every colour at zero.
      if (spriteData.type == WindySprite.Type.CIRCULAR) {
        float maxMagnitude = 0f;
        for (int i = 0; i < verts.Length; i++) {
          maxMagnitude = Mathf.Max(maxMagnitude, verts[i].magnitude);
        }
        // Dividing by 255 makes magnitude/maxMagnitude reach 255 at the farthest vertex from the
        // origin.
        maxMagnitude /= 255f;
        for (int i = 0; i < verts.Length; i++) {
          colors[i].r = (byte) (verts[i].magnitude/maxMagnitude);
          // Horizontal position is scaled by r/256, e.g. a right-edge vertex with r = 128 gets
          // 255*128/256 = 127.5, truncated to 127.
          colors[i].g = (byte) ((verts[i].x - minX)/scaleX*colors[i].r/256f);
          colors[i].b = spriteData.shift;
        }
      } else if (spriteData.type == WindySprite.Type.LINEAR) {
        for (int i = 0; i < verts.Length; i++) {
          // Height from the bottom is stored in red, e.g. a vertex halfway up gives 127.5,
          // truncated to 127.
          colors[i].r = (byte) ((verts[i].y - minY)/scaleY);
          colors[i].g = (byte) ((verts[i].x - minX)/scaleX);
          colors[i].b = spriteData.shift;
        }
      }
      mesh.colors32 = colors;
      // HideAndDontSave keeps the generated mesh out of the hierarchy and out of saved scenes.
      mesh.hideFlags = HideFlags.HideAndDontSave;
    }

    public static Material getDefaultMaterial() {
      if (defaultMaterial == null) {
        // Created only when absent or destroyed, so all callers share one material.
        defaultMaterial = new Material(Shader.Find("Sprites/Windy"));
        defaultMaterial.hideFlags = HideFlags.HideAndDontSave;
      }
      return defaultMaterial;
    }

    public static Mesh getModifiedMesh(WindySpriteData spriteData, bool force) {
      Mesh mesh;
      if (!cache.TryGetValue(spriteData, out mesh)) {
        mesh = new Mesh();
        generateMesh(spriteData, mesh);
        cache.Add(spriteData, mesh);
      }
      // Outside play mode in the editor, every request rebuilds the mesh so sprite edits show up;
      // Clear empties the old data first.
      if (force || (Application.isEditor && !Application.isPlaying)) {
        mesh.Clear();
        generateMesh(spriteData, mesh);
      }
      return mesh;
    }

    public static void regenerateAll() {
      foreach (var cacheItem in cache) {
        cacheItem.Value.Clear();
        generateMesh(cacheItem.Key, cacheItem.Value);
      }
    }
  }
}

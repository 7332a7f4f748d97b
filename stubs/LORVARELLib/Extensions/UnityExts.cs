// Stand-in for com.beltelor.LORVARELLib.Extensions: extensions on Unity objects, components, vectors and colors.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class GameObjectExts {
    public static A EnsureComponent<A>(this GameObject go) where A : Component {
      var c = go.GetComponent<A>();
      return c ? c : go.AddComponent<A>();
    }
    public static A getComponentInChildren<A>(this GameObject go, bool includeInactive) => go.GetComponentInChildren<A>(includeInactive);
    public static void setLayerRecursively(this GameObject go, int layer) {
      go.layer = layer;
      foreach (Transform child in go.transform) child.gameObject.setLayerRecursively(layer);
    }
  }

  public static class ComponentExts {
    public static A clone<A>(
      this A a, Vector3? position = null, Quaternion? rotation = null, Transform parent = null,
      int? siblingIndex = null, bool worldPositionStays = true
    ) where A : Object {
      var c = Object.Instantiate(a, parent, worldPositionStays);
      var go = c as GameObject;
      var t = go ? go.transform : (c as Component)?.transform;
      if (t) {
        if (position.HasValue) t.position = position.Value;
        if (rotation.HasValue) t.rotation = rotation.Value;
        if (siblingIndex.HasValue) t.SetSiblingIndex(siblingIndex.Value);
      }
      return c;
    }
  }

  public static class TransformExts {
    public static void resetLocalAll(this Transform t) {
      t.localPosition = Vector3.zero;
      t.localRotation = Quaternion.identity;
      t.localScale = Vector3.one;
    }
  }

  public static class ObjectExts {
    public static void recordEditorChanges(this Object o, string name) { }
  }

  public static class SceneExts {
    public static IEnumerable<A> findObjectsOfTypeAll<A>(this Scene scene) =>
      scene.GetRootGameObjects().SelectMany(go => go.GetComponentsInChildren<A>(true));
  }

  public static class VectorExts {
    public static Vector3 with3(this Vector3 v, float? x = null, float? y = null, float? z = null) =>
      new Vector3(x ?? v.x, y ?? v.y, z ?? v.z);
    public static Vector2 withY(this Vector2 v, float y) => new Vector2(v.x, y);
    public static Vector3 toVector3(this Vector2 v) => new Vector3(v.x, v.y);
  }

  public struct HSV {
    public readonly float h, s, v, a;
    public HSV(float h, float s, float v, float a) { this.h = h; this.s = s; this.v = v; this.a = a; }
    public HSV mult(float h = 1, float s = 1, float v = 1) => new HSV(this.h * h, this.s * s, this.v * v, a);

    public Color HSVToRGB() {
      if (s <= 0) return new Color(v, v, v, a);
      var hh = (h % 1f + 1f) % 1f * 6f;
      var i = (int) hh;
      var f = hh - i;
      float p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
      switch (i) {
        case 0: return new Color(v, t, p, a);
        case 1: return new Color(q, v, p, a);
        case 2: return new Color(p, v, t, a);
        case 3: return new Color(p, q, v, a);
        case 4: return new Color(t, p, v, a);
        default: return new Color(v, p, q, a);
      }
    }
  }

  public static class ColorExts {
    public static Color withAlpha(this Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);

    public static HSV RGBToHSV(this Color c) {
      var max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
      var min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
      var d = max - min;
      float h = 0;
      if (d > 0) {
        if (max == c.r) h = (c.g - c.b) / d / 6f;
        else if (max == c.g) h = ((c.b - c.r) / d + 2) / 6f;
        else h = ((c.r - c.g) / d + 4) / 6f;
        if (h < 0) h += 1;
      }
      return new HSV(h, max <= 0 ? 0 : d / max, max, c.a);
    }
  }

  public static partial class UIExts {
    public static void replaceSpriteTexture(this Image image, Texture2D texture) {
      var old = image.sprite;
      image.sprite = Sprite.Create(
        texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), old ? old.pixelsPerUnit : 100
      );
    }
  }
}

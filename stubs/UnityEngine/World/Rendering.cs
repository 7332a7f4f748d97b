// Stand-in for Unity's rendering (renderers, materials, meshes, textures, sprites, cameras, screen): holds what is set, draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, ETC2_RGBA8 = 47 }
  public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
  public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2 }

  public sealed class Shader : Object {
    static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
    static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
    Shader() { }

    /// <summary>
    /// Creates and caches a shader for any name not yet seen, where Unity returns null for a shader
    /// it cannot find.
    /// </summary>
    public static Shader Find(string name) {
      Shader s;
      if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
      return s;
    }
    public static int PropertyToID(string name) {
      int id;
      if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
      return id;
    }
  }

  public class Material : Object {
    Dictionary<int, object> values = new Dictionary<int, object>();

    public Material(Shader shader) { this.shader = shader; }
    public Material(Material source) {
      shader = source.shader;
      name = source.name;
      values = new Dictionary<int, object>(source.values);
    }

    internal override Object cloneObject() {
      var m = (Material) base.cloneObject();
      m.values = new Dictionary<int, object>(values);
      return m;
    }

    T get<T>(string name, T otherwise) {
      object v;
      return values.TryGetValue(Shader.PropertyToID(name), out v) ? (T) v : otherwise;
    }

    public Shader shader { get; set; }
    public Color color { get { return get("_Color", Color.white); } set { values[Shader.PropertyToID("_Color")] = value; } }
    public Texture mainTexture { get { return get<Texture>("_MainTex", null); } set { values[Shader.PropertyToID("_MainTex")] = value; } }
    public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
    public void SetFloat(int nameID, float value) => values[nameID] = value;
    public float GetFloat(string name) => get(name, 0f);
    public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
  }

  public class Texture : Object {
    public int width { get; protected set; }
    public int height { get; protected set; }
  }

  public class Texture2D : Texture {
    Color32[] pixels;
    bool readable = true;
    static Texture2D white;

    public Texture2D(int width, int height) {
      this.width = width;
      this.height = height;
      pixels = new Color32[width * height];
    }

    internal override Object cloneObject() {
      var t = (Texture2D) base.cloneObject();
      t.pixels = (Color32[]) pixels.Clone();
      return t;
    }

    public static Texture2D whiteTexture {
      get {
        if (white == null) {
          white = new Texture2D(4, 4);
          white.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray());
        }
        return white;
      }
    }

    void checkReadable() {
      if (!readable) throw new InvalidOperationException($"Texture '{name}' is not readable");
    }
    public Color32[] GetPixels32() { checkReadable(); return (Color32[]) pixels.Clone(); }
    public void SetPixels32(Color32[] colors) {
      checkReadable();
      if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be width * height");
      Array.Copy(colors, pixels, pixels.Length);
    }
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) {
      if (makeNoLongerReadable) readable = false;
    }
  }

  public sealed class Sprite : Object {
    Texture2D texture;
    Vector2 pivotPixels;
    Sprite() { }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
      new Sprite {
        texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
        pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
      };

    public Rect rect { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public Bounds bounds => new Bounds(
      new Vector3((rect.width / 2 - pivotPixels.x) / pixelsPerUnit, (rect.height / 2 - pivotPixels.y) / pixelsPerUnit, 0),
      new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)
    );

    Vector2[] corners => new[] { new Vector2(0, rect.height), new Vector2(rect.width, rect.height), new Vector2(rect.width, 0), Vector2.zero };
    public Vector2[] vertices => corners.Select(c => (c - pivotPixels) / pixelsPerUnit).ToArray();
    public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };
    public Vector2[] uv => corners.Select(c => new Vector2(
      (rect.x + c.x) / Math.Max(1, texture.width), (rect.y + c.y) / Math.Max(1, texture.height)
    )).ToArray();
  }

  public sealed class Mesh : Object {
    public Vector3[] vertices { get; set; } = new Vector3[0];
    public int[] triangles { get; set; } = new int[0];
    public Vector2[] uv { get; set; } = new Vector2[0];
    public Vector2[] uv2 { get; set; } = new Vector2[0];
    public Color[] colors { get; set; } = new Color[0];
    public Color32[] colors32 {
      get { return colors.Select(c => (Color32) c).ToArray(); }
      set { colors = value.Select(c => (Color) c).ToArray(); }
    }
    public int vertexCount => vertices.Length;
    /// <summary>
    /// Does nothing here; Unity computes vertex normals from the triangles.
    /// </summary>
    public void RecalculateNormals() { }
    public void Clear() {
      vertices = new Vector3[0];
      triangles = new int[0];
      uv = uv2 = new Vector2[0];
      colors = new Color[0];
    }
  }

  public sealed class MeshFilter : Component {
    Mesh _mesh;
    public Mesh mesh { get { return _mesh ?? (_mesh = new Mesh()); } set { _mesh = value; } }
  }

  public class Renderer : Component {
    Material[] shared = new Material[1];
    bool instanced;

    public bool enabled { get; set; } = true;
    public int sortingLayerID { get; set; }
    public int sortingOrder { get; set; }

    public Material sharedMaterial {
      get { return shared.FirstOrDefault(); }
      set { shared = new[] { value }; instanced = false; }
    }
    public Material[] sharedMaterials {
      get { return (Material[]) shared.Clone(); }
      set { shared = (Material[]) value.Clone(); instanced = false; }
    }
    public Material material {
      get { return materials.FirstOrDefault(); }
      set { shared = new[] { value }; instanced = true; }
    }
    public Material[] materials {
      get {
        if (!instanced) {
          shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
          instanced = true;
        }
        return shared;
      }
      set { shared = (Material[]) value.Clone(); instanced = true; }
    }
  }

  public sealed class SpriteRenderer : Renderer {
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
  }

  public sealed class MeshRenderer : Renderer { }

  public sealed class LineRenderer : Renderer {
    Vector3[] positions = new Vector3[2];
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
    public float startWidth { get; set; } = 1;
    public float endWidth { get; set; } = 1;
    /// <summary>
    /// Only indices 0 and 1 exist, and a larger index throws IndexOutOfRangeException. Unity holds
    /// positionCount points.
    /// </summary>
    public void SetPosition(int index, Vector3 position) => positions[index] = position;
  }

  public sealed class TrailRenderer : Renderer {
    public float startWidth { get; set; } = 1;
    public float endWidth { get; set; } = 1;
  }

  public sealed class Light : Behaviour {
    public Color color { get; set; } = Color.white;
    public float intensity { get; set; } = 1;
  }

  public sealed class Camera : Behaviour {
    public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5;
    public float fieldOfView { get; set; } = 60;
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000;
    public int cullingMask { get; set; } = -1;
    public TransparencySortMode transparencySortMode { get; set; }

    public Vector3 WorldToViewportPoint(Vector3 position) {
      var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
      var halfHeight = orthographic ? orthographicSize : p.z * (float) Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
      var aspect = (float) Screen.width / Screen.height;
      return new Vector3(0.5f + p.x / (2 * halfHeight * aspect), 0.5f + p.y / (2 * halfHeight), p.z);
    }
  }

  public static class RenderSettings {
    public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1);
    public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
    public static float fogDensity { get; set; } = 0.01f;
    public static float fogStartDistance { get; set; }
    public static float fogEndDistance { get; set; } = 300;
  }

  public struct Resolution {
    public int width { get; set; }
    public int height { get; set; }
  }

  public static class Screen {
    public static int width { get; private set; } = 1280;
    public static int height { get; private set; } = 720;
    public static Resolution currentResolution => new Resolution { width = width, height = height };
    /// <summary>
    /// Takes effect immediately and ignores the fullscreen flag. Unity switches resolution when the
    /// current frame has finished.
    /// </summary>
    public static void SetResolution(int width, int height, bool fullscreen) {
      Screen.width = width;
      Screen.height = height;
    }
  }

  public static class ScreenCapture {
    public static string lastScreenshot { get; private set; }
    /// <summary>
    /// Only records the file name; Unity writes an image of the rendered frame to that path.
    /// </summary>
    public static void CaptureScreenshot(string filename) => lastScreenshot = filename;
  }

  public static class QualitySettings {
    static int level = 5;
    public static void SetQualityLevel(int index) => level = index;
    public static int GetQualityLevel() => level;
  }

  /// <summary>
  /// These are fixed values, while Unity reports the device's actual memory, model and texture
  /// format support.
  /// </summary>
  public static class SystemInfo {
    public static int graphicsMemorySize => 1024;
    public static string deviceModel => "PC";
    public static bool SupportsTextureFormat(TextureFormat format) => format != TextureFormat.ETC2_RGBA8;
  }

  public static class Gizmos {
    public static Color color { get; set; } = Color.white;
    /// <summary>
    /// Gizmo calls draw nothing here; in Unity they draw in the Scene view when called from the
    /// gizmo callbacks.
    /// </summary>
    public static void DrawLine(Vector3 from, Vector3 to) { }
    public static void DrawRay(Vector3 from, Vector3 direction) { }
    public static void DrawSphere(Vector3 center, float radius) { }
  }

  public class GUIContent {
    public static GUIContent none => new GUIContent();
  }

  public class GUIStyleState {
    public Texture2D background { get; set; }
  }

  public class GUIStyle {
    public GUIStyleState normal { get; set; } = new GUIStyleState();
  }

  public static class GUI {
    public static Color color { get; set; } = Color.white;
    /// <summary>
    /// Draws nothing here; Unity draws a box when this is called during OnGUI.
    /// </summary>
    public static void Box(Rect position, GUIContent content, GUIStyle style) { }
  }
}

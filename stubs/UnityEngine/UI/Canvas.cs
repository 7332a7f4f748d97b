// Stand-in for UnityEngine.Canvas and RectTransformUtility: a canvas holds its sorting and camera; screen points map onto rect transforms.
namespace UnityEngine {
  [RequireComponent(typeof(RectTransform))]
  public sealed class Canvas : Behaviour {
    public int sortingOrder { get; set; }
    public int sortingLayerID { get; set; }
    public bool overrideSorting { get; set; }
    public Camera worldCamera { get; set; }
  }

  public static class RectTransformUtility {
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
      // The rect's origin and unit axes are projected and inverted as a 2D affine map; Unity casts
      // the camera ray onto the rect's plane, so perspective cameras give other points.
      Vector2 o = toScreen(rect, cam, Vector2.zero), ax = toScreen(rect, cam, Vector2.right) - o, ay = toScreen(rect, cam, Vector2.up) - o;
      var det = ax.x * ay.y - ax.y * ay.x;
      if (Mathf.Approximately(det, 0)) { localPoint = Vector2.zero; return false; }
      var d = screenPoint - o;
      localPoint = new Vector2((d.x * ay.y - d.y * ay.x) / det, (ax.x * d.y - ax.y * d.x) / det);
      return true;
    }

    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) {
      Vector2 p;
      if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out p)) return false;
      var r = rect.rect;
      return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
    }

    static Vector2 toScreen(RectTransform rect, Camera cam, Vector2 local) {
      var world = rect.TransformPoint(local);
      if (cam == null) return world;
      var v = cam.WorldToViewportPoint(world);
      return new Vector2(v.x * Screen.width, v.y * Screen.height);
    }
  }
}

// Stand-in for UnityEngine.RectTransform: a UI transform holding its anchored position and size.
namespace UnityEngine {
  public sealed class RectTransform : Transform {
    /// <summary>
    /// Here this is just localPosition; Unity measures anchoredPosition from the anchors, so the
    /// two differ once the anchors move.
    /// </summary>
    public Vector2 anchoredPosition {
      get { return localPosition; }
      set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }
    public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

    public void GetWorldCorners(Vector3[] fourCornersArray) {
      var r = rect;
      fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y));
      fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height));
      fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height));
      fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y));
    }
  }
}

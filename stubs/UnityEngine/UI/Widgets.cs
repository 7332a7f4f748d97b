// Stand-in for UnityEngine.UI: graphics and widgets hold the values the code sets; a scroll rect moves its content on scroll events.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  [RequireComponent(typeof(RectTransform))]
  public abstract class Graphic : UIBehaviour {
    public virtual Color color { get; set; } = Color.white;
    public virtual bool raycastTarget { get; set; } = true;
    protected virtual void OnPopulateMesh(VertexHelper vh) { }
  }

  public class VertexHelper {
    public void Clear() { }
  }

  public abstract class MaskableGraphic : Graphic { }

  public class Image : MaskableGraphic {
    float _fillAmount = 1;
    public Sprite sprite { get; set; }
    public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
  }

  public class Text : MaskableGraphic {
    public virtual string text { get; set; } = "";
  }

  public class Selectable : UIBehaviour { }

  public class Slider : Selectable {
    float _value;
    public float minValue { get; set; }
    public float maxValue { get; set; } = 1;
    public virtual float value { get { return _value; } set { _value = Mathf.Clamp(value, minValue, maxValue); } }
  }

  public class InputField : Selectable {
    public Graphic placeholder { get; set; }
    public string text { get; set; } = "";
  }

  public class ScrollRect : UIBehaviour, IScrollHandler {
    public enum MovementType { Unrestricted, Elastic, Clamped }

    public RectTransform content { get; set; }
    public RectTransform viewport { get; set; }
    public bool horizontal { get; set; } = true;
    public bool vertical { get; set; } = true;
    public MovementType movementType { get; set; } = MovementType.Elastic;
    public float scrollSensitivity { get; set; } = 1;

    /// <summary>
    /// LateUpdate does nothing here, so Elastic content scrolled past its edge stays there; Unity's
    /// ScrollRect pulls it back in LateUpdate.
    /// </summary>
    protected virtual void LateUpdate() { }

    public virtual void OnScroll(PointerEventData data) {
      if (!isActiveAndEnabled || content == null) return;
      var delta = data.scrollDelta;
      delta.y *= -1;
      if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
      if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
      var position = content.anchoredPosition + delta * scrollSensitivity;
      if (movementType == MovementType.Clamped)
        position = new Vector2(clamp(position.x, 0), clamp(position.y, 1));
      content.anchoredPosition = position;
    }

    float clamp(float position, int axis) {
      var view = viewport ?? (RectTransform) transform;
      float viewMin = view.rect.x, viewSize = view.rect.width;
      float contentMin = content.rect.x * content.localScale.x, contentSize = content.rect.width * content.localScale.x;
      if (axis == 1) {
        viewMin = view.rect.y; viewSize = view.rect.height;
        contentMin = content.rect.y * content.localScale.y; contentSize = content.rect.height * content.localScale.y;
      }
      var pivot = axis == 0 ? content.pivot.x : content.pivot.y;
      if (contentSize < viewSize) { contentMin -= pivot * (viewSize - contentSize); contentSize = viewSize; }
      var lo = viewMin + viewSize - contentSize - contentMin;
      return Mathf.Clamp(position, lo, viewMin - contentMin);
    }
  }
}

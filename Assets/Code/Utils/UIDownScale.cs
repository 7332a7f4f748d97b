/*
 * Shrinks the object by pressedScale while pressed and restores its earlier scale on release.
 * Other code can also call pointerUp directly. The pressed flag keeps a second down from
 * compounding the shrink.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Utils {
  public class UIDownScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    [SerializeField] float pressedScale = 0.9f;

    Vector3 releasedScale;
    bool pressed;

    public void OnPointerDown(PointerEventData eventData) {
      if (pressed) return;
      pressed = true;
      // Captured at each press, so a scale changed elsewhere between presses becomes the new
      // released scale.
      releasedScale = transform.localScale;
      transform.localScale = releasedScale * pressedScale;
    }

    public void OnPointerUp(PointerEventData eventData) => pointerUp();

    public void pointerUp() {
      if (!pressed) return;
      pressed = false;
      transform.localScale = releasedScale;
    }
  }
}

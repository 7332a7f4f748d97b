// Stand-in for com.beltelor.LORVARELLib.Components.UIDownUpForwarder: a UI element's presses and releases as observables.
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.beltelor.LORVARELLib.Components {
  public class UIDownUpForwarder : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    readonly Subject<Unit> _onDown = new Subject<Unit>(), _onUp = new Subject<Unit>();
    public IObservable<Unit> onDown => _onDown;
    public IObservable<Unit> onUp => _onUp;

    public void OnPointerDown(PointerEventData eventData) => _onDown.push(F.unit);
    public void OnPointerUp(PointerEventData eventData) => _onUp.push(F.unit);
  }
}

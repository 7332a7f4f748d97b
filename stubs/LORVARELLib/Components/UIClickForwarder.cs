// Stand-in for com.beltelor.LORVARELLib.Components.UIClickForwarder: a UI element's clicks as an observable.
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.beltelor.LORVARELLib.Components {
  public class UIClickForwarder : MonoBehaviour, IPointerClickHandler {
    readonly Subject<Unit> _onClick = new Subject<Unit>();
    public IObservable<Unit> onClick => _onClick;

    public void OnPointerClick(PointerEventData eventData) => _onClick.push(F.unit);
  }
}

namespace com.beltelor.LORVARELLib.Extensions {
  public static class UIClickForwarderExts {
    public static IObservable<Unit> uiClick(this UIClickForwarder forwarder) => forwarder.onClick;
    public static IObservable<Unit> uiClick(this GameObject go) => go.EnsureComponent<UIClickForwarder>().onClick;
  }
}

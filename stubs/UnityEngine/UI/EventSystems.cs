// Stand-in for UnityEngine.EventSystems: the event system, pointer data, raycasting against UI graphics and handler dispatch.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
  public abstract class UIBehaviour : MonoBehaviour {
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }
    protected virtual void OnRectTransformDimensionsChange() { }
  }

  public class EventSystem : UIBehaviour {
    static readonly List<EventSystem> systems = new List<EventSystem>();
    public static EventSystem current => systems.Count > 0 ? systems[0] : null;

    protected override void OnEnable() { systems.Add(this); }
    protected override void OnDisable() { systems.Remove(this); }

    /// <summary>
    /// Unlike Unity, which collects hits from each active raycaster module, this stub hit-tests
    /// every enabled raycast-target Graphic under a live root directly. It needs no
    /// GraphicRaycaster and orders hits by the governing canvas's sortingOrder, then by later
    /// position in a depth-first walk of the hierarchy.
    /// </summary>
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
      raycastResults.Clear();
      var order = new Dictionary<GameObject, int>();
      foreach (var root in EngineLoop.gameObjects.Where(go => go.alive && go.transform.parent == null).ToArray())
        number(root.transform, order);
      var hits =
        from g in Object.FindObjectsOfType<Graphic>()
        where g.isActiveAndEnabled && g.raycastTarget && order.ContainsKey(g.gameObject)
        let canvases = canvasesAbove(g.transform)
        where canvases.All(c => c.enabled)
        let sorting = canvases.FirstOrDefault(c => c.overrideSorting) ?? canvases.LastOrDefault()
        let cam = canvases.Count > 0 ? canvases[canvases.Count - 1].worldCamera : null
        where RectTransformUtility.RectangleContainsScreenPoint((RectTransform) g.transform, eventData.position, cam)
        orderby sorting == null ? 0 : sorting.sortingOrder descending, order[g.gameObject] descending
        select new RaycastResult { gameObject = g.gameObject };
      raycastResults.AddRange(hits);
    }

    static List<Canvas> canvasesAbove(Transform t) {
      var result = new List<Canvas>();
      for (; t != null; t = t.parent) {
        var c = t.GetComponent<Canvas>();
        if (c != null) result.Add(c);
      }
      return result;
    }

    static void number(Transform t, Dictionary<GameObject, int> order) {
      order[t.gameObject] = order.Count;
      foreach (var child in t.children) number(child, order);
    }
  }

  public struct RaycastResult {
    public GameObject gameObject { get; set; }
  }

  public class BaseEventData {
    /// <summary>
    /// The event system argument is ignored in this stub, while Unity's BaseEventData keeps it to
    /// back properties such as currentInputModule and selectedObject.
    /// </summary>
    public BaseEventData(EventSystem eventSystem) { }
  }

  public class PointerEventData : BaseEventData {
    public enum InputButton { Left, Right, Middle }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    public Vector2 position { get; set; }
    public Vector2 scrollDelta { get; set; }
    public Vector2 delta { get; set; }
    public InputButton button { get; set; }
  }

  public interface IEventSystemHandler { }
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
  public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
  public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

  public static class ExecuteEvents {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(pointer(d));
    public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(pointer(d));
    public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(pointer(d));
    public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(pointer(d));

    static PointerEventData pointer(BaseEventData data) {
      var p = data as PointerEventData;
      if (p == null) throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(PointerEventData)}");
      return p;
    }

    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
      if (target == null || !target.activeInHierarchy) return false;
      var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour) || ((Behaviour) (object) h).isActiveAndEnabled).ToArray();
      foreach (var handler in handlers) {
        try { functor(handler, eventData); }
        catch (Exception e) {
          // When EngineLoop.rethrow is set, the handler's exception propagates here, whereas Unity
          // logs it and goes on to the next handler.
          if (EngineLoop.rethrow) throw;
          Debug.LogException(e);
        }
      }
      return handlers.Length > 0;
    }

    public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction)
      where T : IEventSystemHandler {
      for (var t = root == null ? null : root.transform; t != null; t = t.parent)
        if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
      return null;
    }
  }
}

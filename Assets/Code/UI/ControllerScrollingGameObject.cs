/*
 * Gives ControllerScrolling a default action that replays each scroll request as a synthetic UI
 * scroll event on a chosen object, optionally clamping a CustomScrollRect while that event runs.
 */
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI {
  public class ControllerScrollingGameObject : ControllerScrolling {
    [SerializeField] GameObject objectToScroll;
    [SerializeField] ScrollingDirection scrollingDirection = ScrollingDirection.LEFT_RIGHT;
    
    public enum ScrollingDirection : byte { LEFT_RIGHT, TOP_DOWN }

    public class Init : ControllerScrolling.Init {
      /// <summary>
      /// Builds the action from this backing and passes it to the base constructor, so callers need
      /// not supply a callback.
      /// </summary>
      public Init(
        ControllerScrollingGameObject backing, Camera canvasCamera, IRxVal<ScreenPosition> mouse,
        Option<CustomScrollRect> customScrollRect = default(Option<CustomScrollRect>)
      ) : base(backing, canvasCamera, mouse, backing.defaultAction(customScrollRect)) {}
    }

    public OnTrigger defaultAction(Option<CustomScrollRect> customScrollRect) =>
      ((trigger, amount) => {
        // Left negates the amount: Left with 50 gives -50, and Right with 50 gives 50.
        var objectScroll = amount * (trigger == InputController.Trigger.Left ? -1 : 1);
        var pointerData = new PointerEventData(EventSystem.current) {
          scrollDelta = scrollingDirection == ScrollingDirection.LEFT_RIGHT ? new Vector2(0, objectScroll) : new Vector2(objectScroll, 0)
        };
        // Elastic is only a placeholder when no scroll rect is given; in that case it is never
        // written back.
        var previousMovementType = CustomScrollRect.MovementType.Elastic;
        // The scroll rect is switched to Clamped for the synchronous scroll event, and its old
        // movement type is restored once the event returns.
        foreach (var scrollRec in customScrollRect) {
          previousMovementType = scrollRec.movementType;
          scrollRec.movementType = CustomScrollRect.MovementType.Clamped;
        }

        ExecuteEvents.Execute<IScrollHandler>(objectToScroll, pointerData, ExecuteEvents.scrollHandler);
        foreach (var scrollRec in customScrollRect) scrollRec.movementType = previousMovementType;
      });
  }
}

/*
 * Two pointer hover zones at the top and bottom edges. direction is checked every frame. It gives
 * TOP while the pointer is in the top zone, or BOTTOM while it is in the bottom zone. Frames with
 * the pointer in neither zone give nothing. The top zone wins if both report a share.
 * changeBordersAlpha starts both zones' alpha effects and joins them into one subscription.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.UI {
  /// <summary>Hover zones at the top and bottom edges: scroll that way while the pointer is in one.</summary>
  public class BorderScrolling : MonoBehaviour {
    public enum Direction : byte { TOP, BOTTOM }

    [SerializeField, NotNull] PointerHoverZoneBinding top, bottom;

    public class Init {
      public readonly IObservable<Direction> direction;
      readonly PointerHoverZoneBinding.Init top, bottom;

      public Init(BorderScrolling backing, Camera canvasCamera, IRxVal<ScreenPosition> mouse) {
        top = new PointerHoverZoneBinding.Init(backing.top, canvasCamera, mouse);
        bottom = new PointerHoverZoneBinding.Init(backing.bottom, canvasCamera, mouse);
        direction = Observable.everyFrame.collect(_ =>
          top.percentageInZone.value > 0 ? F.some(Direction.TOP)
          : bottom.percentageInZone.value > 0 ? F.some(Direction.BOTTOM)
          : F.none<Direction>()
        );
      }

      public ISubscription changeBordersAlpha() => top.changeImageAlpha().join(bottom.changeImageAlpha());
    }
  }
}

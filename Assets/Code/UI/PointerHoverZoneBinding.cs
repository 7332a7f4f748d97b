/*
 * Reports how far the pointer has travelled through a hover zone as a reactive value, and can
 * drive an image's alpha from it. A gizmo on the selected object outlines the zone and its
 * measuring direction, and rotate90 switches the measurement from width to height.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TypeSafe;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.UI {
  public class PointerHoverZoneBinding : MonoBehaviour, IMB_OnDrawGizmosSelected {
    [SerializeField] Image image;
    [SerializeField] RectTransform hoverZone;
    [SerializeField] bool rotate90;

    public void OnDrawGizmosSelected() {
      var worldCorners = new Vector3[4];
      hoverZone.GetWorldCorners(worldCorners);
      
      // World corners arrive as bottom-left, top-left, top-right, bottom-right. rotate90 shifts
      // each index by one, so the gizmo marks the bottom edge midpoint and the upward left edge
      // instead of the left edge midpoint and the top edge.
      var rotated = rotate90 ? 3 : 0;
      var blc = rotate90 ? 0 : 1;
      var btc = rotate90 ? 1 : 2;
      var brc = rotate90 ? 2 : 3;
      var mid = (worldCorners[rotated] + worldCorners[blc]) * 0.5f;
      var ray = worldCorners[btc] - worldCorners[blc];
      // The sphere radius is a tenth of the edge length times the x scale.
      Gizmos.DrawSphere(mid, transform.lossyScale.x * ray.magnitude * 0.1f);
      Gizmos.DrawRay(mid, ray);
      
      Gizmos.color = Color.blue;
      Gizmos.DrawLine(worldCorners[rotated], worldCorners[blc]);
      Gizmos.DrawLine(worldCorners[blc], worldCorners[btc]);
      Gizmos.DrawLine(worldCorners[btc], worldCorners[brc]);
      Gizmos.DrawLine(worldCorners[brc], worldCorners[rotated]);
    }

    public class Init {
      readonly PointerHoverZoneBinding backing;
      public readonly IRxVal<float> percentageInZone;
      public Init(
        PointerHoverZoneBinding backing,
        Camera canvasCamera, IRxVal<ScreenPosition> mouse
      ) {
        this.backing = backing;
        percentageInZone = 
          mouse.map(m => {
            var localPos = Vector2.zero;
            var isInside = RectTransformUtility.RectangleContainsScreenPoint(backing.hoverZone, m.position, canvasCamera)
                           && RectTransformUtility.ScreenPointToLocalPointInRectangle(backing.hoverZone, m.position, canvasCamera, out localPos);

            // Outside the zone the value is 0. Inside, it is 1 minus the local coordinate over the
            // size, measured from the zone's pivot, so x 50 in a zone 200 wide gives 0.75.
            return isInside ? 1- (backing.rotate90 ? localPos.y / backing.hoverZone.rect.height : localPos.x / backing.hoverZone.rect.width) : 0;
          });
      }

      void changeImageAlpha(float f) {
        if (backing.image) backing.image.color = backing.image.color.withAlpha(f);
      }

      /// <summary>
      /// Only changed values reach the image, and a missing image is skipped.
      /// </summary>
      public ISubscription changeImageAlpha() =>
        percentageInZone.changedValues().subscribe(changeImageAlpha);
    }
  }
}

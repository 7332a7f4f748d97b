/*
 * Tints each listed Spine slot with one color once at Start, then calls the renderer's LateUpdate
 * so the mesh is rebuilt with the new colors at once.
 */
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code.Spine {
  [RequireComponent(typeof(SkeletonRenderer))]
  public class SpineMultipleSlotColor : MonoBehaviour {
    [SpineSlot]
    public string[] targetSlot;
    public Color color = Color.white;

    internal void Start() {
      var rend = GetComponent<SkeletonRenderer>();
      foreach (var target in targetSlot) {
        rend.skeleton.FindSlot(target).SetColor(color);
      }
      rend.LateUpdate();
    }
  }
}

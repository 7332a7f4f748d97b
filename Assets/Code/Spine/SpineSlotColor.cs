/*
 * Tints one Spine slot once at Start and calls the renderer's LateUpdate so the mesh is rebuilt
 * with that color at once.
 */
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code.Spine {
  [RequireComponent(typeof(SkeletonRenderer))]
  public class SpineSlotColor : MonoBehaviour {
    [SpineSlot]
    public string targetSlot;
    public Color color = Color.white;

    internal void Start() {
      var rend = GetComponent<SkeletonRenderer>();
      rend.skeleton.FindSlot(targetSlot).SetColor(color);
      rend.LateUpdate();
    }
  }
}

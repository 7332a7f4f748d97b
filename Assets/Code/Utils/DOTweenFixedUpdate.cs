/*
 * At Start, switches the tweens of DOTween animation components on this object and its children to
 * fixed-update timing, skipping components that have no tween yet.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Code.Utils {
  public class DOTweenFixedUpdate : MonoBehaviour {
    void Start() {
      var anim = GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
      foreach (var a in anim) {
        var tween = a.tween;
        if (tween == null) continue;
        tween.SetUpdate(UpdateType.Fixed);
      }
    }
  }
}

/*
 * Drives an Animator's "speed" float: fixed at 1 in menus, otherwise the scaled car speed.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.CarVisuals {
  public class CarAnimationWithAnimator : CarAnimationSimple {
    [NotNull] public Animator animator;

    public override void inMenuUpdate() => animator.SetFloat("speed", 1f);

    protected override void setSpeed(float speed) => animator.SetFloat("speed", speed);
  }
}

/*
 * Moves a projectile each frame at a fixed speed, either toward a Target component or along a
 * fixed direction vector. Init hooks its per-frame step into the component's Update through the
 * private onUpdate event. It also schedules a hit after selfDestroyDelay. Reaching a target within
 * one step raises onHit and the inspector code events. Dispose unhooks the step and stops the
 * delayed hit.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using Coroutine = com.beltelor.LORVARELLib.Concurrent.Coroutine;

namespace Assets.Code.Transformers {
  public class SeekingProjectileMovement : MonoBehaviour, IMB_Update {
    public class Init : IDisposable {
      private readonly SeekingProjectileMovement backing;
      /// <summary>
      /// Left is a target to seek; right is a direction to fly in and is never checked for arrival.
      /// </summary>
      private readonly Either<Target, Vector3> target;
      public event Action onHit;
      private readonly Coroutine selfDestroyCor;

      private Vector3 lastFramePos;

      public Init(
          SeekingProjectileMovement backing,
          Either<Target, Vector3> target,
          Vector3 startPos
      ) {
        this.backing = backing;
        this.target = target;
        backing.transform.position = startPos;
        backing.onUpdate += update;
        lastFramePos = Vector3.zero;
        // Fires hit after the delay whether or not anything was reached, so the projectile always
        // ends.
        this.selfDestroyCor = ASync.WithDelay(backing.selfDestroyDelay, hit, backing);
      }

      private void update() {
        Vector3 dir;
        if (target.isLeft) {
          var leftTarget = target.__unsafeGetLeft;
          // A destroyed target compares false in Unity. The projectile then keeps its last frame's
          // direction of travel. lastFramePos starts at zero, so on the first frame that direction
          // is from the origin.
          dir = leftTarget
            ? (leftTarget.transform.position - backing.transform.position)
            : (backing.transform.position - lastFramePos);
        }
        else {
          dir = target.__unsafeGetRight;
        }

        var moveVec = dir.normalized * backing.speed * Time.deltaTime;
        // Faces the image along the motion, then turns it −90° about Y to suit the sprite's
        // orientation.
        backing.projectileImage.rotation = Quaternion.LookRotation(moveVec) * Quaternion.Euler(0, -90, 0);
        // When the remaining distance is shorter than this frame's step, the target counts as
        // reached before the step would overshoot it.
        if (dir.sqrMagnitude < moveVec.sqrMagnitude && target.isLeft) {
          var leftTarget = target.__unsafeGetLeft;
          if (leftTarget) leftTarget.hit();
          hit();
        }
        lastFramePos = backing.transform.position;
        backing.transform.Translate(moveVec);
      }

      private void hit() {
        onHit?.Invoke();
        backing.onHitCodeEvent.invoke();
      }

      public void Dispose() {
        backing.onUpdate -= update;
        selfDestroyCor.stop();
      }
    }

    [SerializeField, NotNull] private Transform projectileImage;
    [SerializeField] private int speed;
    [SerializeField] private float selfDestroyDelay = 1;
    [SerializeField, CreateDerived] private CodeEvent[] onHitCodeEvent;

    private event Action onUpdate;

    public void Update() {
      onUpdate?.Invoke();
    }
  }
}

/*
 * Keeps a list of Target components whose colliders are inside a 2D trigger area and carry the
 * given tag, and returns the nearest one to a point. Enter and exit handlers are added to the
 * body's GameObject and keep the list current. Entries whose collider was destroyed or disabled
 * are pruned lazily when a query runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Transformers {
  public class TargetAreaCollider {
    private readonly List<Tpl<Collider2D, Target>> targets;
    private readonly string tag;

    public TargetAreaCollider(
      Rigidbody2D colliderBody,
      string tag
    ) {
      targets = new List<Tpl<Collider2D, Target>>();
      this.tag = tag;

      colliderBody
        .gameObject
        .EnsureComponent<TriggerEnter2D>()
        .triggerEnter
        .filter(isRightTag)
        .subscribe(c => {
          // Tagged colliders without a Target component are not added.
          foreach (var target in F.opt(c.GetComponent<Target>())) {
            targets.Add(F.t(c, target));
          }
        });

      colliderBody
        .gameObject
        .EnsureComponent<TriggerExit2D>()
        .triggerExit
        .filter(isRightTag)
        .subscribe(c => targets.RemoveAll(t => t._1 == c));
    }

    private bool isRightTag(Collider2D collider) => collider.CompareTag(tag);
    private void removeInvalidTargets() => targets.RemoveAll(t => !t._1 || !t._1.isActiveAndEnabled);

    public Option<Target> closestTarget(Vector3 to) {
      removeInvalidTargets();
      if (targets.Any()) {
        Target closestTarget = targets[0]._2;
        // Starting at MaxValue guarantees the first target is taken. On equal distances the
        // earlier entry wins.
        float closestSqrDist = float.MaxValue;
        foreach (var t in targets) {
          var dir = t._1.transform.position - to;
          var sqrDist = dir.sqrMagnitude;
          if (sqrDist < closestSqrDist) {
            closestTarget = t._2;
            closestSqrDist = sqrDist;
          }
        }

        return closestTarget.some();
      }
      else return Option<Target>.None;
    }
  }
}

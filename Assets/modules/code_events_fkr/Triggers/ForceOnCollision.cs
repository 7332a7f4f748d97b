/*
 * On collision, applies an impulse force and an optional torque to the rigidbody that hit this
 * object, at most once per cooldown seconds. Hits from the Wheel layer are redirected to the
 * nearest ancestor on the Body layer, and a car-body hit first calls gotForce on each play screen.
 * With onlyCar set, objects that are not part of a car are ignored.
 */
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using static UnityEngine.Time;

namespace Assets.modules.code_events_fkr.Triggers {
  class ForceOnCollision : MonoBehaviour {
    public bool onlyCar = true;

    public Vector2 force = new Vector2(0, 10);
    public float torque = 0f;
    public float cooldown = 1f;

    private float lastTrigger = float.MinValue;

    void OnCollisionEnter2D(Collision2D collision) {
      if (!enabled) return;
      if (time - lastTrigger < cooldown) return;

      if (!collision.rigidbody) return;

      Rigidbody2D body = collision.rigidbody;
      GameObject collGO = collision.gameObject;

      var isBody = collGO.layer == (int) SRLayers.Body;

      if (collGO.layer == (int) SRLayers.Wheel) {
        // A wheel with no Body-layer ancestor is ignored entirely.
        if (!findCarBody(ref collGO)) return;
        body = collGO.GetComponent<Rigidbody2D>();
        isBody = true;
      }

      if (!body) return;
      if (!onlyCar || isBody) {
        if (isBody) {
          foreach (var i in PlayScreen.instance) i.gotForce();
          if (PlayScreen.instance.isNone && Log.isWarn)
            Log.warn($"{nameof(ForceOnCollision)}#{nameof(OnCollisionEnter2D)}({collision}): play screen is empty!");
        }

        // The cooldown starts only when a force is actually applied.
        lastTrigger = time;
        body.AddForce(force, ForceMode2D.Impulse);
        if (torque != 0) body.AddTorque(torque, ForceMode2D.Impulse);
      }
    }

    /// <summary>
    /// Walks from go up through its parents, testing go itself first; go is replaced through ref
    /// only when a Body-layer object is found.
    /// </summary>
    private static bool findCarBody(ref GameObject go) {
      for (
        GameObject goIt = go; goIt != null;
        goIt = goIt.transform.parent != null ? goIt.transform.parent.gameObject : null
      ) {
        if (goIt.layer == (int) SRLayers.Body) {
          go = goIt;
          return true;
        }
      }

      return false;
    }
  }
}

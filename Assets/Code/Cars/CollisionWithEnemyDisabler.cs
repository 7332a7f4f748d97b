/*
 * Counts physics steps in which the body touches the enemy or enemy-wheel layers. After
 * collisionFrames consecutive steps it hides floaters and shows triggers. Once at least
 * disabledFrames steps have passed and triggers touch neither layer, it swaps them back.
 */
using UnityEngine;

namespace Assets.Code.Cars {
  public class CollisionWithEnemyDisabler : MonoBehaviour {
    readonly int layerMask = SRLayers.Enemy_Wheel.mask | SRLayers.Enemy.mask;

    public Rigidbody2D body;
    public GameObject floaters;
    public Rigidbody2D triggers;
    public int collisionFrames;
    public int disabledFrames;

    bool disabled;
    int disabledFor = 0;
    int collidingFor = 0;

    void FixedUpdate() {
      if (!disabled) {
        if (body.IsTouchingLayers(layerMask)) {
          collidingFor++;
          if (collidingFor >= collisionFrames) {
            changeState(true);
          }
        } else {
          // Contact must be consecutive; any step without it restarts the count.
          collidingFor = 0;
        }
      } else {
        disabledFor++;
        if (disabledFor >= disabledFrames) {
          if (!triggers.IsTouchingLayers(layerMask)) {
            changeState(false);
          }
        }
      }
    }

    /// <summary>
    /// Both counters reset, so each phase counts from zero, and floaters and triggers are always in
    /// opposite states.
    /// </summary>
    void changeState(bool disable) {
      disabled = disable;
      disabledFor = 0;
      collidingFor = 0;
      floaters.SetActive(!disable);
      triggers.gameObject.SetActive(disable);
    }
  }
}

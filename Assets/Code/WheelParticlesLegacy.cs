/*
 * Drives mud emission from ground contact and wheel spin. Collisions on a masked layer mark
 * contact, and each physics step enables emission only if contact was reported. The rate is the
 * joint's absolute speed times emmisionRate.
 */
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code {
  class WheelParticlesLegacy : MonoBehaviour {
    public HingeJoint2D wheelJoint;
    public ParticleSystem mudParticles;
    public LayerMask layerMask;

		private ParticleSystem.EmissionModule emission;
    private bool doMud;
    public float emmisionRate = 1f;
    
    public void Start () {
      wheelJoint.gameObject.EnsureComponent<Collision2DObs>().
        collisionEnterStay.subscribe(onCollision);
			emission = mudParticles.emission;
    }

		void onCollision(Collision2D col) {
			// Shifts one bit to the collider's layer and tests it against the mask; layers outside
			// the mask are ignored.
			if ((1 << col.gameObject.layer & layerMask) == 0) return;
      doMud = true;
		}
    
    public void FixedUpdate() {
      emission.enabled = doMud;

      emission.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Abs(wheelJoint.jointSpeed) * emmisionRate);
      // The flag is cleared every step, so emission needs fresh collision reports to continue.
      doMud = false;
    }
  }
}

/*
 * Emits particles where a wheel touches matching ground. Start gets the particles from the
 * subclass, subscribes to the wheel's collision enter and stay events and caches the emission
 * module; without particles it logs and disables itself. A collision on a matching layer, and tag
 * when _withTag is on, stores the first contact and sets a flag. The next FixedUpdate places and
 * turns the particles at that contact, scales rate and start speed by the hinge joint speed, picks
 * the forward or back pose by spin direction, and clears the flag.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using Assets.Code.Utils;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Cars {

  abstract class WheelParticlesBase : MonoBehaviour, IMB_Start, IMB_FixedUpdate {
    [SerializeField, NotNull] HingeJoint2D wheelJoint;

    public LayerMask layerMask;
    public float emmisionRate = 1f, speedRate = 1f;

    public bool _withTag;
    /// <summary>
    /// The Inspect attribute reads this to show tagMask only when _withTag is on.
    /// </summary>
    bool withTag => _withTag;

    [SerializeField,
     TextField(TextFieldType.Tag),
     Inspect(nameof(withTag))]
    string tagMask;

    public Vector3 rotationForward, rotationBack;
    public Vector3 posForward, posBack;

    [SerializeField, NotNull] Transform particlesParent;
    WheelParticles particles;
    ParticleSystem.EmissionModule emission;
    bool emitParticles;
    ContactPoint2D contact;

    protected abstract Option<WheelParticles> getWheelParticlesOpt();

    public void Start() {
      var wheelParticlesOpt = getWheelParticlesOpt();

      foreach (var particlesToUse in wheelParticlesOpt) {
        particles = particlesToUse;
        wheelJoint.gameObject.EnsureComponent<Collision2DObs>().collisionEnterStay.subscribe(onCollision);
        emission = particles.system.emission;
      }
      if (wheelParticlesOpt.isNone) {
        if (Log.isError)
          Log.error(nameof(wheelParticlesOpt) + " is None on " + name + "!", this);
        enabled = false;
      }
    }

    void onCollision(Collision2D col) {
      // Layer test example: layer 8 gives bit 256, which must be set in layerMask for the contact
      // to count.
      if ((1 << col.gameObject.layer & layerMask) == 0 || withTag && !col.gameObject.CompareTag(tagMask)) return;
      contact = col.contacts[0];
      emitParticles = true;
    }

    public void FixedUpdate() {
      // Set before the early return so steps without a contact switch emission off.
      emission.enabled = emitParticles;
      if (!emitParticles) return;

      // initialize local variables
      var jointSpeed = wheelJoint.jointSpeed;

      // Example: joint speed -200 with emmisionRate 0.5 gives 100 particles per second; the
      // absolute value keeps reverse spin positive.
      emission.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Abs(jointSpeed) * emmisionRate);

      var main = particles.system.main;
      main.startSpeed = Mathf.Abs(jointSpeed) * speedRate;

      particlesParent.position = new Vector3(contact.point.x, contact.point.y, transform.position.z);
      // A contact normal of (0, 1) gives 90 - 90 = 0 degrees, so the parent's up axis follows the
      // surface normal.
      particlesParent.rotation = Quaternion.Euler(
        0f,
        0f,
        Mathf.Atan2(contact.normal.y, contact.normal.x) * Mathf.Rad2Deg - 90
      );
      // Positive joint speed selects the forward pose; zero or negative selects the back pose.
      particles.inner.localEulerAngles = jointSpeed > 0.0f ? rotationForward : rotationBack;
      particles.inner.localPosition = jointSpeed > 0.0f ? posForward : posBack;

      emitParticles = false;
    }

    public struct WheelParticles {
      public readonly ParticleSystem system;
      public readonly Transform inner;
      public WheelParticles(ParticleSystem system, Transform inner) {
        this.system = system;
        this.inner = inner;
      }
    }
  }
}

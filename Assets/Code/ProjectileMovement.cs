/*
 * Each frame turns the projectile image to face its body's velocity, with a -90 degree yaw
 * correction. A rotation set through changeImageRotation is overwritten by Update while this
 * component runs.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code {
  public class ProjectileMovement: MonoBehaviour, IMB_Update {
    [SerializeField] private Transform projectileImage;
    public Rigidbody2D body;

    public void Update() {
      projectileImage.rotation = Quaternion.LookRotation(body.velocity) * Quaternion.Euler(0, -90, 0);
    }

    public void changeImageRotation(Quaternion rotation) {
      projectileImage.rotation = rotation;
    }
  }
}

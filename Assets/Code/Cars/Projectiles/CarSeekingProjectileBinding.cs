/*
 * Inspector references for a seeking projectile launcher.
 */
using Assets.Code.Sounds;
using Assets.Code.Transformers;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Cars.Projectiles {
  public class CarSeekingProjectileBinding : MonoBehaviour {
    [NotNull] public SoundInfoOption shootingSound;
    [NotNull] public Transform shotPosition;
    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old name.
    /// </summary>
    [NotNull, FormerlySerializedAs("particles")] public ParticleSystem particlesPrefab;
    [NotNull] public SeekingProjectileMovement projectilePrefab;
  }
}

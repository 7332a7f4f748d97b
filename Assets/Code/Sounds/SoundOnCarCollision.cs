/*
 * Holds the sound tied to a car colliding with this object.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Sounds {
  public class SoundOnCarCollision : MonoBehaviour {
    [NotNull] public SoundInfo sound;
  }
}

/*
 * Holds a sprite reference on this object for other code.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Sounds {
  public class SpriteSoundReference : MonoBehaviour {
    [NotNull] public Sprite sprite;
  }
}

/*
 * Holds the scene references for trick feedback: the container, the wheelie tween, the back and
 * front flip effects and their sounds. It has no behaviour of its own. The second type is a
 * concrete, non-generic option wrapper marked Serializable, so an optional TricksBinding can be
 * set in the Unity inspector.
 */
namespace Assets.Code.Screens.PlayUI {
  using DG.Tweening;
  using JetBrains.Annotations;
  using Screens.Bindings;
  using Sounds;
  using System;
  using com.beltelor.ObroVia.unity_serialization;
  using UnityEngine;

  public class TricksBinding : MonoBehaviour {
    [NotNull] public GameObject container;
    // normal tricks
    public DOTweenAnimation wheelieAnim;
    public BackflipEffectBinding backFlipAnim, frontFlipAnim;
    public SoundInfo backFlipSound, frontFlipSound, wheelieSound;
  }

  [Serializable]
  public class TricksBindingOption : UnityOption<TricksBinding> { }
}

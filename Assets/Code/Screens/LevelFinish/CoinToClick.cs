/*
 * Drives one clickable coin. reset sets both scales back to one and stops both particle systems,
 * and waitToBeClicked starts the idle spray. explode pulses the coin and then swaps the spray for
 * the explosion.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using JetBrains.Annotations;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DG.Tweening;

namespace Assets.Code.Screens.LevelFinish {
public class CoinToClick : MonoBehaviour {
  [NotNull] public Transform forMovingLocally;
  [SerializeField, NotNull] Transform forPulse;
  [SerializeField, NotNull] ParticleSystem explosion;
  [SerializeField, NotNull] ParticleSystem spray;

  /// <summary>
  /// Splits the duration into three equal beats: grow to 1.3×, hold, then shrink to zero. With 300
  /// ms, each beat lasts 0.1 s.
  /// </summary>
  static void pulse(Transform objectTransform, Duration duration) {
    var beatDuration = duration.seconds / 3f;
    var bigPulse = objectTransform.DOScale(Vector3.one * 1.3f, beatDuration).SetEase(Ease.OutQuad);
    var returnToSmall = objectTransform.DOScale(Vector3.zero, beatDuration).SetEase(Ease.OutQuad);
    DOTween.Sequence()
      .Append(bigPulse)
      .AppendInterval(beatDuration)
      .Append(returnToSmall).Play();
  }

  public void explode() {
    var pulseDuration = 300.millis();
    pulse(forPulse, pulseDuration);

    // The 0.4 s delay falls just after the 0.3 s pulse has shrunk the coin to zero.
    ASync.WithDelay(0.4f, () => {
      spray.Stop();
      explosion.Play();
    }, this);
  }

  public void reset() {
    transform.localScale = Vector3.one; 
    forPulse.localScale = Vector3.one;
    spray.Stop();
    explosion.Stop();
  }

  public void waitToBeClicked() {
    spray.Play();
  }
}
}

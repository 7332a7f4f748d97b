// Stand-in for DOTween Pro's animation components: a tween set up in the inspector, made on Awake.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core {
  /// <summary>
  /// Awake builds one tween from the inspector fields; the DO methods do nothing while none exists.
  /// </summary>
  public enum DOTweenAnimationType { None, LocalMove, LocalRotate, Scale }

  public abstract class ABSAnimationComponent : MonoBehaviour {
    [NonSerialized] public Tween tween;
  }
}

namespace DG.Tweening {
  public class DOTweenAnimation : ABSAnimationComponent {
    public DOTweenAnimationType animationType;
    public Vector3 endValueV3;
    public float duration = 1, delay;
    public Ease easeType = Ease.OutQuad;
    public int loops = 1;
    public LoopType loopType;
    public bool isFrom, isRelative, autoPlay = true, autoKill = true;

    void Awake() => CreateTween();

    void OnDestroy() {
      if (tween != null) tween.Kill();
      tween = null;
    }

    public void CreateTween() {
      if (tween != null && tween.active) return;
      Tween t;
      switch (animationType) {
        case DOTweenAnimationType.LocalMove: t = transform.DOLocalMove(endValueV3, duration); break;
        case DOTweenAnimationType.LocalRotate: t = transform.DOLocalRotate(endValueV3, duration); break;
        case DOTweenAnimationType.Scale: t = transform.DOScale(endValueV3, duration); break;
        default: t = DOTween.Sequence().AppendInterval(duration); break;
      }
      var tweener = t as Tweener;
      if (isFrom && tweener != null) tweener.From();
      if (isRelative) t.SetRelative();
      tween = t.SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType).SetAutoKill(autoKill);
      if (!autoPlay) tween.Pause();
    }

    public void DOPlay() => tween?.Play();
    public void DOPlayBackwards() => tween?.PlayBackwards();
    public void DOPause() => tween?.Pause();
    /// <summary>
    /// fromHere is ignored in this stub; DOTween Pro uses it to restart from the target's current
    /// values.
    /// </summary>
    public void DORestart(bool fromHere = false) => tween?.Restart();
    public void DORewind() {
      if (tween == null || !tween.active) return;
      tween.rewind();
      tween.playing = false;
    }
    public void DOGoto(float time) {
      if (tween == null || !tween.active) return;
      tween.delayDone = true;
      tween.goTo(time, false);
      tween.playing = false;
    }
  }

  public class DOTweenPath : ABSAnimationComponent {
    public List<Vector3> wps = new List<Vector3>();
  }
}

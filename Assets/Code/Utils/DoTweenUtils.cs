/*
 * toDisposable lets a tween be stopped through IDisposable by killing it. sequence appends tweens
 * in order, so each one starts when the previous one ends.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;

namespace Assets.Code.Utils {
  public static class DoTweenUtils {
    public static IDisposable toDisposable(this Tween tween) =>
      new Subscription(() => tween.Kill());

    public static Sequence sequence(IEnumerable<Tween> tweens) {
      var s = DOTween.Sequence();
      foreach (var t in tweens) s.Append(t);
      return s;
    }
  }
}

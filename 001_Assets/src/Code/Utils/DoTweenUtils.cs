using System;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;

namespace Assets.Code.Utils {
  public static class DoTweenUtils {
    public static IDisposable toDisposable(this Tween tween) =>
      new Subscription(() => tween.Kill());
  }
}

// Stand-in for the DOTween plug-in: the settings, control and shortcut extension methods the game calls.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
  /// <summary>
  /// Settings and control methods only set fields on the tween and return it for chaining; each
  /// shortcut makes a tween through DOTween.to with a getter, a setter and, where a plain blend
  /// won't do, its own evaluate function.
  /// </summary>
  public static class TweenSettingsExtensions {
    public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
    public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, t.loopType);
    public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
      if (t.parent != null) return t;
      t.loops = loops == 0 ? 1 : loops;
      t.loopType = loopType;
      return t;
    }
    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    public static T SetDelay<T>(this T t, float delay) where T : Tween {
      if (t.parent != null) return t;
      t.delay = delay;
      t.delayDone = delay <= 0;
      return t;
    }
    public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
    public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
    public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween { t.updateType = updateType; return t; }
    public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    public static T From<T>(this T t) where T : Tweener { t.from(); return t; }
  }

  public static class TweenExtensions {
    public static T Play<T>(this T t) where T : Tween {
      if (t.active && (t.backwards ? t.position > 0 : !t.complete)) t.playing = true;
      return t;
    }
    public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
    public static void Rewind(this Tween t) { if (t.active) { t.rewind(); t.playing = false; } }
  }

  public static class ShortcutExtensions {
    public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
      DOTween.to(() => target.position, v => target.position = v, endValue, duration, target, DOTween.lerp, (a, b) => a + b);

    public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
      DOTween.to(() => target.localPosition, v => target.localPosition = v, endValue, duration, target, DOTween.lerp, (a, b) => a + b);

    public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
      localMoveAxis(target, new Vector3(endValue, 0, 0), duration, true);

    public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
      localMoveAxis(target, new Vector3(0, endValue, 0), duration, false);

    static Tweener localMoveAxis(Transform target, Vector3 endValue, float duration, bool x) {
      var t = DOTween.to(() => target.localPosition, v => target.localPosition = v, endValue, duration, target, DOTween.lerp);
      t.evaluate = (tw, e) => {
        var v = tw.getter();
        if (x) v.x = DOTween.lerp(tw.startValue.x, tw.endValue.x, e);
        else v.y = DOTween.lerp(tw.startValue.y, tw.endValue.y, e);
        return v;
      };
      return t;
    }

    public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
      rotate(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);

    public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
      rotate(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);

    static Tweener rotate(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) {
      var t = DOTween.to(getter, setter, endValue, duration, target, DOTween.lerp);
      t.evaluate = (tw, e) => DOTween.lerp(tw.startValue, tw.startValue + shortest(tw.endValue - tw.startValue), e);
      return t;
    }

    static Vector3 shortest(Vector3 d) => new Vector3(wrap(d.x), wrap(d.y), wrap(d.z));
    static float wrap(float angle) {
      angle %= 360;
      return angle > 180 ? angle - 360 : angle < -180 ? angle + 360 : angle;
    }

    public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
      DOTween.to(() => target.localScale, v => target.localScale = v, endValue, duration, target, DOTween.lerp, (a, b) => a + b);

    public static Tweener DOScale(this Transform target, float endValue, float duration) =>
      target.DOScale(new Vector3(endValue, endValue, endValue), duration);

    /// <summary>
    /// randomness is ignored in this stub, unlike DOTween; the shake passes through
    /// vibrato×duration random offsets that shrink linearly toward zero, e.g. vibrato 10 and
    /// duration 0.5 give 5 steps.
    /// </summary>
    public static Tweener DOShakeRotation(this Transform target, float duration, float strength, int vibrato, float randomness) {
      var steps = Math.Max(1, (int) (vibrato * duration));
      var offsets = new Vector3[steps + 1];
      for (var i = 0; i < steps; i++) offsets[i] = UnityEngine.Random.onUnitSphere * (strength * (1 - (float) i / steps));
      var t = DOTween.to(() => target.localEulerAngles, v => target.localEulerAngles = v, Vector3.zero, duration, target, DOTween.lerp);
      t.evaluate = (tw, e) => {
        var f = e * steps;
        var i = Math.Min((int) f, steps - 1);
        return tw.startValue + DOTween.lerp(offsets[i], offsets[i + 1], f - i);
      };
      return t.SetEase(Ease.Linear);
    }

    /// <summary>
    /// pathMode and resolution are ignored in this stub, and each segment gets an equal share of
    /// the time whatever its length, while DOTween moves along a path at constant speed.
    /// </summary>
    public static TweenerCore<Vector3, Vector3[], PathOptions> DOLocalPath(
      this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution
    ) => DOTween.add(new TweenerCore<Vector3, Vector3[], PathOptions> {
      getter = () => target.localPosition, setter = v => target.localPosition = v, endValue = path, duration = duration, target = target,
      evaluate = (t, e) => pathPoint(t.startValue, t.endValue, t.plugOptions.isClosedPath, pathType, e)
    });

    static Vector3 pathPoint(Vector3 start, Vector3[] waypoints, bool closed, PathType type, float t) {
      var points = new Vector3[waypoints.Length + (closed ? 2 : 1)];
      points[0] = start;
      waypoints.CopyTo(points, 1);
      if (closed) points[points.Length - 1] = start;
      var segments = points.Length - 1;
      if (segments == 0) return start;
      var f = Mathf.Clamp01(t) * segments;
      var i = Math.Min((int) f, segments - 1);
      var u = f - i;
      Vector3 p1 = points[i], p2 = points[i + 1];
      if (type == PathType.Linear) return DOTween.lerp(p1, p2, u);
      var p0 = i > 0 ? points[i - 1] : closed ? points[segments - 1] : p1;
      var p3 = i + 2 <= segments ? points[i + 2] : closed ? points[1] : p2;
      return 0.5f * (2 * p1 + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (u * u) + (3 * p1 - p0 - 3 * p2 + p3) * (u * u * u));
    }

    public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
      DOTween.to(() => target.color, c => target.color = c, endValue, duration, target, lerp);

    public static Tweener DOFade(this Graphic target, float endValue, float duration) {
      var t = DOTween.to(() => target.color, c => target.color = c, new Color(0, 0, 0, endValue), duration, target, lerp);
      t.evaluate = (tw, e) => {
        var c = tw.getter();
        c.a = DOTween.lerp(tw.startValue.a, tw.endValue.a, e);
        return c;
      };
      return t;
    }

    static Color lerp(Color a, Color b, float t) =>
      new Color(DOTween.lerp(a.r, b.r, t), DOTween.lerp(a.g, b.g, t), DOTween.lerp(a.b, b.b, t), DOTween.lerp(a.a, b.a, t));
  }
}

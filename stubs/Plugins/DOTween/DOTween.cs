// Stand-in for the DOTween plug-in: the tween manager, driven from a hidden DontDestroyOnLoad behaviour's Update/FixedUpdate.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening {
  public static class DOTween {
    internal static readonly List<Tween> tweens = new List<Tween>();
    static DOTweenComponent _driver;

    internal static DOTweenComponent driver {
      get {
        if (_driver == null) {
          tweens.Clear();
          var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
          UnityEngine.Object.DontDestroyOnLoad(go);
          _driver = go.AddComponent<DOTweenComponent>();
        }
        return _driver;
      }
    }

    internal static T add<T>(T tween) where T : Tween {
      _ = driver;
      tweens.Add(tween);
      return tween;
    }

    internal static TweenerCore<T, T, NoOptions> to<T>(
      DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, object target, Func<T, T, float, T> lerp, Func<T, T, T> add = null
    ) => DOTween.add(new TweenerCore<T, T, NoOptions> {
      getter = getter, setter = setter, endValue = endValue, duration = duration, target = target,
      evaluate = (t, e) => lerp(t.startValue, t.endValue, e), addRelative = add
    });

    internal static float lerp(float a, float b, float t) => a + (b - a) * t;
    internal static Vector3 lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

    public static Sequence Sequence() => add(new Sequence());

    public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
      to(getter, setter, endValue, duration, null, lerp, (a, b) => a + b);

    public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
      to(getter, setter, endValue, duration, null, lerp, (a, b) => a + b);

    /// <summary>
    /// Matches only a tween's target here, whereas DOTween also kills tweens whose id equals the
    /// argument.
    /// </summary>
    public static int Kill(object targetOrId, bool complete = false) {
      var killed = 0;
      foreach (var t in tweens.ToArray())
        if (t.active && Equals(t.target, targetOrId)) { t.Kill(complete); killed++; }
      return killed;
    }

    internal static void tick(UpdateType type, float deltaTime, float unscaledDeltaTime) {
      foreach (var t in tweens.ToArray()) {
        if (!t.active || t.updateType != type) continue;
        var o = t.target as UnityEngine.Object;
        if (!ReferenceEquals(o, null) && o == null) { t.active = false; tweens.Remove(t); continue; }
        t.tick(t.independent ? unscaledDeltaTime : deltaTime);
      }
    }
  }
}

namespace DG.Tweening.Core {
  struct NoOptions { }

  sealed class DOTweenComponent : MonoBehaviour {
    void Update() => DOTween.tick(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime);
    void FixedUpdate() => DOTween.tick(UpdateType.Fixed, Time.deltaTime, Time.deltaTime);
  }
}

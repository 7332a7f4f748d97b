// Stand-in for UnityEngine: AnimationCurve and Keyframe (cubic Hermite between keys, clamped outside them).
using System;

namespace UnityEngine {
  [Serializable]
  internal struct Keyframe {
    public float time, value, inTangent, outTangent;

    internal Keyframe(float time, float value, float inTangent, float outTangent) {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
  }

  [Serializable]
  public class AnimationCurve {
    readonly Keyframe[] keys;

    internal AnimationCurve(params Keyframe[] keys) {
      this.keys = (Keyframe[]) keys.Clone();
      Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
    }

    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
      new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));

    /// <summary>
    /// Keys here carry no weights, so each segment is a plain cubic Hermite; Unity applies tangent
    /// weights when a key's weighted mode is set.
    /// </summary>
    public float Evaluate(float time) {
      if (keys == null || keys.Length == 0) return 0;
      if (time <= keys[0].time) return keys[0].value;
      var last = keys[keys.Length - 1];
      if (time >= last.time) return last.value;
      var i = 1;
      while (keys[i].time < time) i++;
      Keyframe k0 = keys[i - 1], k1 = keys[i];
      var dt = k1.time - k0.time;
      if (dt <= 0) return k1.value;
      var t = (time - k0.time) / dt;
      float t2 = t * t, t3 = t2 * t;
      return (2 * t3 - 3 * t2 + 1) * k0.value + (t3 - 2 * t2 + t) * dt * k0.outTangent
        + (-2 * t3 + 3 * t2) * k1.value + (t3 - t2) * dt * k1.inTangent;
    }
  }
}

// Stand-in for the DOTween plug-in: its enums, path options and the ease curves the game uses.
using System;

namespace DG.Tweening {
  /// <summary>
  /// Holds only some of DOTween's eases, lacking Unset, Expo, Circ, Elastic and Back, so the
  /// members' numbers differ from the library's.
  /// </summary>
  public enum Ease {
    Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
    InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InBounce, OutBounce, InOutBounce
  }
  public enum LoopType { Restart, Yoyo }
  public enum UpdateType { Normal, Fixed }
  public enum PathType { Linear, CatmullRom }
  public enum PathMode { Ignore, Full3D }
  public enum OrientType { None, ToPath }

  static class Easing {
    public static float eval(Ease ease, float t) {
      if (ease == Ease.Linear) return t;
      var family = ((int) ease - 1) / 3;
      switch (((int) ease - 1) % 3) {
        case 0: return easeIn(family, t);
        case 1: return 1 - easeIn(family, 1 - t);
        default: return t < 0.5f ? easeIn(family, 2 * t) / 2 : 1 - easeIn(family, 2 - 2 * t) / 2;
      }
    }

    static float easeIn(int family, float t) {
      if (family == 0) return 1 - (float) Math.Cos(t * Math.PI / 2);
      if (family == 5) return 1 - outBounce(1 - t);
      return (float) Math.Pow(t, family + 1);
    }

    static float outBounce(float t) {
      const float n = 7.5625f, d = 2.75f;
      if (t < 1 / d) return n * t * t;
      if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
      if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
      t -= 2.625f / d;
      return n * t * t + 0.984375f;
    }
  }
}

namespace DG.Tweening.Plugins.Options {
  public struct PathOptions {
    public bool isClosedPath;
    public OrientType orientType;
  }
}

// Stand-in for UnityEngine.Time, advanced by EngineLoop.frame.
namespace UnityEngine {
  public static class Time {
    static float _time, _deltaTime;
    internal static bool inFixedStep;

    public static float timeScale { get; set; } = 1;
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float fixedTime { get; internal set; }
    public static float time => inFixedStep ? fixedTime : _time;
    public static float deltaTime => inFixedStep ? fixedDeltaTime : _deltaTime;
    public static float unscaledTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    /// <summary>
    /// Advances only once per frame here; Unity's reads the real clock, so it changes within a
    /// frame too.
    /// </summary>
    public static float realtimeSinceStartup => unscaledTime;
    public static int frameCount { get; private set; }

    internal static void advance(float dt) {
      frameCount++;
      unscaledDeltaTime = dt;
      unscaledTime += dt;
      _deltaTime = dt * timeScale;
      _time += _deltaTime;
    }

    internal static void reset() {
      _time = _deltaTime = fixedTime = 0;
      unscaledTime = unscaledDeltaTime = 0;
      timeScale = 1;
      inFixedStep = false;
    }
  }
}

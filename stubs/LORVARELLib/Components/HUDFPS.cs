// Stand-in for com.beltelor.LORVARELLib.Components.HUDFPS: an on-screen frame-rate meter (nothing is drawn here; it keeps the rate).
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components {
  public class HUDFPS : MonoBehaviour {
    public float fps { get; private set; }

    public static HUDFPS create() => new GameObject(nameof(HUDFPS)).AddComponent<HUDFPS>();

    void Update() {
      if (Time.unscaledDeltaTime > 0) fps = 1 / Time.unscaledDeltaTime;
    }
  }
}

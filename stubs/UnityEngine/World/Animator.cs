// Stand-in for UnityEngine.Animator: holds the parameters and triggers set; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine {
  public sealed class Animator : Behaviour {
    Dictionary<string, float> floats = new Dictionary<string, float>();
    List<string> triggers = new List<string>();

    public void SetFloat(string name, float value) => floats[name] = value;
    public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0; }
    public void SetTrigger(string name) => triggers.Add(name);
  }
}

// Stand-in for UnityEngine.ScriptableObject: data assets the scripts read.
using System;

namespace UnityEngine {
  public class ScriptableObject : Object {
    public static T CreateInstance<T>() where T : ScriptableObject => (T) CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type) {
      var so = (ScriptableObject) Activator.CreateInstance(type, true);
      so.name = "";
      return so;
    }
  }
}

// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);

  [Serializable]
  public abstract class UnityEventBase {
    [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
  }

  [Serializable]
  public class UnityEvent : UnityEventBase {
    public void AddListener(UnityAction call) => listeners.Add(call);
    public void RemoveListener(UnityAction call) => listeners.Remove(call);
    /// <summary>
    /// Only runtime listeners are called; Unity also calls persistent listeners set in the
    /// Inspector.
    /// </summary>
    public void Invoke() {
      foreach (UnityAction call in listeners.ToArray()) call();
    }
  }

  [Serializable]
  public abstract class UnityEvent<T0> : UnityEventBase {
    public void AddListener(UnityAction<T0> call) => listeners.Add(call);
    public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
    public void Invoke(T0 arg0) {
      foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
    }
  }
}

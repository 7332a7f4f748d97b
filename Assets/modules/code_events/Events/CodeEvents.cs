using UnityEngine;

namespace Assets.modules.code_events.Events {
  /// <summary>An action composed in the inspector, run by the component that lists it.</summary>
  public abstract class CodeEvent : MonoBehaviour {
    public abstract void onEvent();
  }

  /// <summary>An action on the object that took part in what happened (e.g. the other collider).</summary>
  public abstract class CodeEventGameObject : MonoBehaviour {
    public abstract void onEvent(GameObject go);
  }

  public static class CodeEventExts {
    public static void invoke(this CodeEvent[] events) {
      if (events == null) return;
      // A null array does nothing. Empty or destroyed slots fail Unity's bool test and are
      // skipped.
      foreach (var e in events) if (e) e.onEvent();
    }

    public static void invoke(this CodeEventGameObject[] events, GameObject go) {
      if (events == null) return;
      foreach (var e in events) if (e) e.onEvent(go);
    }

    /// <summary>
    /// Only checks that the array has entries; the slots themselves may still be empty.
    /// </summary>
    public static bool isSet(this CodeEvent[] events) => events != null && events.Length > 0;
  }
}

/*
 * When fired with an object, writes that object's name to the Unity console. logType chooses the
 * level: Debug.Log, LogWarning or LogError.
 */
using Assets.modules.code_events.Events;
using UnityEngine;

namespace Assets.MiniScripts.CodeEventsGO
{
  internal class LogCollidingObjectName : CodeEventGameObject
  {
    [SerializeField] private LogCollidingObjectName.LogType logType;

    public override void onEvent(GameObject go)
    {
      // Each of the three enum values has a case; any other value logs nothing.
      switch (this.logType)
      {
        case LogCollidingObjectName.LogType.Messege:
          Debug.Log(go.name);
                    break;
        case LogCollidingObjectName.LogType.Warning:
          Debug.LogWarning(go.name);
                    break;
        case LogCollidingObjectName.LogType.Error:
          Debug.LogError(go.name);
                    break;
                }
    }

    public enum LogType
    {
      Messege,
      Warning,
      Error,
    }
  }
}

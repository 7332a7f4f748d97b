/*
 * When fired, gives each LevelInit that PlayScreen.instance yields a new CameraOffsetData built
 * from the configured offset and duration.
 */
using Assets.modules.code_events.Events;
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  [AddComponentMenu("")]
  internal class MoveCameraOffsetOverTime : CodeEvent
  {
    [SerializeField] private Vector3 offset;
    [SerializeField] private float duration = 1f;

    public override void onEvent()
    {
      foreach (PlayScreen.Init.LevelInit instance in PlayScreen.instance)
        instance.customCameraOffset = new CameraOffsetData(this.offset, this.duration);
    }
  }

  /// <summary>
  /// Pairs a camera offset with the duration over which it is applied. As a struct, each assignment
  /// stores its own copy.
  /// </summary>
  public struct CameraOffsetData
  {
    public Vector3 offset;
    public float duration;

    public CameraOffsetData(Vector3 offset, float duration)
    {
      this.offset = offset;
      this.duration = duration;
    }
  }
}

/*
 * When fired, passes transformToChase, duration and zoom to setChase on each LevelInit that
 * PlayScreen.instance yields.
 */
using Assets.modules.code_events.Events;
using Assets.Code.Screens;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  [AddComponentMenu("")]
  public class CameraChaseEvent : CodeEvent
  {
    [SerializeField] [NotNull] private Transform transformToChase;
    [SerializeField] private float duration;
    /// <summary>
    /// Passed through as the chase zoom, which CameraChaseController uses as the camera's z
    /// position.
    /// </summary>
    [SerializeField] private float zoom = -40.0f;

    public override void onEvent()
    {
      foreach (PlayScreen.Init.LevelInit instance in PlayScreen.instance)
        instance.setChase(this.transformToChase, this.duration, this.zoom);
    }
  }
}

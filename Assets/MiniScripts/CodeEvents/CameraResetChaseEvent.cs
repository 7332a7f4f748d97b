/*
 * When fired, calls resetChase with the configured duration on each LevelInit that
 * PlayScreen.instance yields, ending a camera chase.
 */
using Assets.modules.code_events.Events;
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  [AddComponentMenu("")]
  public class CameraResetChaseEvent : CodeEvent
  {
    [SerializeField] private float duration;

    public override void onEvent()
    {
      foreach (PlayScreen.Init.LevelInit instance in PlayScreen.instance)
        instance.resetChase(this.duration);
    }
  }
}

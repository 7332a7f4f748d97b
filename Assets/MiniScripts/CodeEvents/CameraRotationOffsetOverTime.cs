/*
 * When fired, passes the rotation, duration and DOTween ease to setRotationOffset on each
 * LevelInit that PlayScreen.instance yields.
 */
using Assets.modules.code_events.Events;
using Assets.Code.Screens;
using DG.Tweening;
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  [AddComponentMenu("")]
  internal class CameraRotationOffsetOverTime : CodeEvent
  {
    [SerializeField] private Vector3 rotation;
    [SerializeField] private float duration = 1f;
    [SerializeField] private Ease easeType = Ease.Linear;

    public override void onEvent()
    {
      foreach (PlayScreen.Init.LevelInit instance in PlayScreen.instance)
        instance.setRotationOffset(this.rotation, this.duration, this.easeType);
    }
  }
}

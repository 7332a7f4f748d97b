/*
 * Turns a left and a right button, each driven by an on-screen image or by player actions, into
 * one tilt value that updates as they are pressed.
 */
using System;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Reactive;
using InControl;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.PlayUI {
  public class DualButtonModule : MonoBehaviour {
    [NotNull] public Image leftImage, rightImage;
    [NotNull] public Image[] controllerTiltImages;

    public class Init {
      public readonly DualButtonModule backing;
      public readonly IRxVal<float> outputRx;

      public Init(
        MonoBehaviour owner, DualButtonModule backing, PlayerAction[] left, PlayerAction[] right, Func<bool> active
      ) {
        this.backing = backing;
        var leftPressed = pressed(new PlayUI.PlayUIButton(owner, new[] { backing.leftImage.gameObject }, left, disabledChecker: active));
        var rightPressed = pressed(new PlayUI.PlayUIButton(owner, new[] { backing.rightImage.gameObject }, right, disabledChecker: active));
        // Left minus right: left alone gives 1, right alone gives -1, and both or neither give 0.
        outputRx = leftPressed.zip(rightPressed).map(t => (t._1 ? 1f : 0f) - (t._2 ? 1f : 0f));
      }

      static IRxVal<bool> pressed(PlayUI.PlayUIButton button) =>
        button.onDown.map(_ => true).join(button.onUp.map(_ => false)).toRxVal(false);
    }
  }

  [Serializable] public class DualButtonOption : UnityOption<DualButtonModule> { }
}

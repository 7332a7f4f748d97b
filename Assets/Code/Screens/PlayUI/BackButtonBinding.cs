/*
 * Holds the back button object with its press and release event lists and can switch the button
 * on; the option class lets Unity serialize it.
 */
using System;
using Assets.modules.code_events.Events;
using com.beltelor.ObroVia.unity_serialization;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class BackButtonBinding : MonoBehaviour {
    [Serializable]
    public class MenuButton {
      [NotNull] public GameObject button;
      public CodeEvent[] buttonPressed, buttonReleased;
    }

    public MenuButton backButton;

    public void enable() => backButton.button.SetActive(true);
  }

  [Serializable] public class BackButtonBindingOption : UnityOption<BackButtonBinding> { }
}

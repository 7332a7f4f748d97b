/*
 * Holds the pause panel's buttons, tint image and panel transform; the close button is optional.
 */
#region

using System;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Assets.Code.Screens.Bindings {
  public class PausePanelBinding : MonoBehaviour {
    /// <summary>
    /// A concrete non-generic subclass, so the inspector can serialize the optional close button.
    /// </summary>
    [Serializable]
    public class UIClickOption : UnityOption<UIClickForwarder> {}

    public UIClickForwarder home;
    public UIClickForwarder restart;
    public UIClickForwarder resume;
    public UIClickOption close;
    public Image tint;
    public Transform panel;
  }
}

/*
 * A popup that exposes its close and watch-ad buttons. Start subscribes the close button to
 * deactivate the popup's own GameObject; nothing here subscribes to watchAd.
 */
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens.LevelFinish {
  public class FreeCoinsPopup : MonoBehaviour, IMB_Start {

    [SerializeField, NotNull] UIClickForwarder _close;
    [SerializeField, NotNull] UIClickForwarder _watchAd;

    public UIClickForwarder watchAd { get { return _watchAd; } }
    public UIClickForwarder closeButton { get { return _close; } }

    public void Start() 
      => _close.onClick.subscribe(_ 
        => gameObject.SetActive(false)
      );
  }
}

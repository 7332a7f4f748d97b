/*
 * Holds the loading screen's image and exposes it through a screen wrapper that is kept out of
 * navigation history.
 */
using Assets.Code.Screens.enums;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens {
  public class LoadingScreen : ScreenBehaviour {
    [SerializeField] Image loadingText;

    public class Init : DefaultScreen, IUsableScreen {
      readonly LoadingScreen backing;

      public Image loadingText => backing.loadingText;

      /// <summary>
      /// False, so the inherited onLeaveTo tells callers not to record this screen in history.
      /// </summary>
      public override bool recordInHistory => false;
      public override GameObject gameObject => backing.gameObject;

      public Init(LoadingScreen backing) : base(ScreensEnum.Loading) {
        this.backing = backing;
      }
    }
  }
}

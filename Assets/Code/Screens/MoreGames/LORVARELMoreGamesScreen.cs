/*
 * Shows a grid of game buttons built from a delayed-init promo config, plus a popup for a selected
 * game. Buttons are built only after the config is ready and the screen has first become active.
 * Icon textures load through a shared static queue, two at a time. Only one popup exists at a
 * time; back closes it first. InitBase holds the state, and each switchTo wraps it in a new Init,
 * which can open a game directly and reports that the listing was opened.
 */
using System;
using Assets.Code.Configuration;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.enums;
using Assets.Code.UI;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Functional.F;
using ObroVia = com.beltelor.ObroVia;

namespace Assets.Code.Screens.MoreGames {
  public class LORVARELMoreGamesScreen : ScreenBehaviour {
    [SerializeField, FormerlySerializedAs("selectedGamePopup")]
    SelectedGamePopup _selectedGamePopup;
    [SerializeField] GamePlaceBinding prefabBinding;
    [SerializeField] UIClickForwarder home;
    [SerializeField] Transform grid;
    [SerializeField] SocialBinding socialButton;
    [SerializeField] ControllerScrollingGameObject _controllerScrolling;

    /// <summary>
    /// CLOSE_POP_UP makes back stop after closing the popup. BACK_TO_HOME_SCREEN lets back continue
    /// to the screen's default handling.
    /// </summary>
    public enum BackButtonBehavior : byte {
      CLOSE_POP_UP,
      BACK_TO_HOME_SCREEN
    }

    // This is to limit the amount of fetching to two images at a time. 
    public static ASyncNAtATimeQueue<Tpl<LazyVal<Url>, Future<Texture2D>>, Texture2D>
    texture2dQueue =
      ASyncNAtATimeQueue.a<Tpl<LazyVal<Url>, Future<Texture2D>>, Texture2D>(
        t => {
          var urlLazy = t._1; // Force lazy evaluation
          urlLazy.getM();
          // The queue receives the texture future built in buttonSettingToTpl for the same entry.
          return t._2;
        }, 2
      );

    /// <summary>
    /// Pairs a lazy icon URL, base URL plus icon path, with a texture future built from it. The
    /// fetch is wrapped with asNonCancellable and dropError.
    /// </summary>
    public static Tpl<LazyVal<Url>, Future<Texture2D>> buttonSettingToTpl(
      ObroVia.Configuration.TLPXPromoSharedConfig config, ObroVia.Data.XPromoGridButtonSettings buttonSetting
    ) {
      var urlLazy = lazy(() => config.baseUrl + buttonSetting.iconUrl);
      var textureF =
        urlLazy
          .asFuture()
          .flatMap(url => PromoImageFetcher.fetch(url)
            .asNonCancellable()
            .dropError());
      return t(urlLazy, textureF);
    }

    // Offloading handling to dedicated class
    [PublicAPI]
    public class InitBase : DefaultScreen {
      public readonly LORVARELMoreGamesScreen backing;

      readonly ObroVia.Analytics.LORVARELAnalytics analytics;
      readonly ObroVia.Init.IDelayedInitSubsystem<ObroVia.Configuration.TLPXPromoStatefulConfig> config;
      readonly ControllerScrolling.Init controllerScrolling;
      /// <summary>
      /// Completed on the first onBecomeActive. Building waits on this gate and then on the config
      /// future; later tryComplete calls find it already completed.
      /// </summary>
      readonly Promise<Unit> buildButtonsGate;

      Option<SelectedGamePopup.Init> selectedGamePopup;

      public InitBase(
        LORVARELMoreGamesScreen backing, ObroVia.Analytics.LORVARELAnalytics analytics, ObroVia.Init.IDelayedInitSubsystem<ObroVia.Configuration.TLPXPromoStatefulConfig> config,
        com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, Camera canvasCamera, IRxVal<ScreenPosition> mouse
      ) : base(ScreensEnum.MoreGames) {
        backing.home.onClick.subscribe(_ => eventStream.push(ScreenEventHomeClicked.instance));

        this.backing = backing;
        this.analytics = analytics;
        this.config = config;

        Future<Unit>.async(out buildButtonsGate)
          .flatMap(_ => config.future)
          .onComplete(buildButtons);

        // The template stays hidden and is only cloned; each clone is activated in prepareButton.
        backing._selectedGamePopup.gameObject.SetActive(false);
        backing.prefabBinding.gameObject.SetActive(false);

        controllerScrolling = new ControllerScrollingGameObject.Init(backing._controllerScrolling, canvasCamera, mouse);

        new SocialBinding.Init(backing.socialButton, backing.transform, analytics).forSideEffects();

        // If handleBack does not consume the click, for example with a BACK_TO_HOME_SCREEN popup
        // that base also declines, a default back event is pushed.
        backing._selectedGamePopup.closeButton.onClick.subscribe(_ => {
          if (!handleBack()) eventStream.push(ScreenEventBackClicked.default_);
        });
      }

      public override void onBecomeActive() {
        base.onBecomeActive();
        // Scrolling is enabled only while the screen is active and is switched off again in
        // disable.
        controllerScrolling.setEnabled(true);
        buildButtonsGate.tryComplete(unit);
      }

      public override void disable() {
        controllerScrolling.setEnabled(false);
        base.disable();
      }

      public override bool handleBack() => closeSelectedGamePopup() || base.handleBack();

      public bool isReady => config.tryInit().isSome;

      /// <summary>
      /// Returns true only when an open popup had CLOSE_POP_UP. Any open popup is disposed and
      /// cleared either way; with no popup it returns false.
      /// </summary>
      bool closeSelectedGamePopup() {
        bool r = selectedGamePopup.isSome;
        foreach (var popup in selectedGamePopup) {
          r = popup.backBehavior == BackButtonBehavior.CLOSE_POP_UP;
          popup.Dispose();
          this.selectedGamePopup = Option<SelectedGamePopup.Init>.None;
        }
        return r;
      }

      /// <summary>
      /// Clones one button per app, in config order, under the grid.
      /// </summary>
      void buildButtons(ObroVia.Configuration.TLPXPromoStatefulConfig config) {
        foreach (var appStatefulSettings in config.apps) {
          var gamePlaceBinding = backing.prefabBinding.clone(parent: backing.grid);
          var button = prepareButton(config.shared, appStatefulSettings, gamePlaceBinding);
          // Opens the popup with the clicked button's icon future.
          button.onClick.subscribe(init => this.openGame(appStatefulSettings.gridButtonSettings, init.gameLogo.textureFtr, BackButtonBehavior.CLOSE_POP_UP));
        }
      }

      /// <summary>
      /// Activates the clone, queues its icon fetch and returns the button binding with the icon
      /// future, name and new flag.
      /// </summary>
      public static GamePlaceBinding.Init prepareButton(
        ObroVia.Configuration.TLPXPromoSharedConfig sharedConfig,
        ObroVia.Configuration.XPromoGridButtonStatefulSettings appStatefulSettings,
        GamePlaceBinding gamePlaceSpot
      ) {
        var tpl = buttonSettingToTpl(sharedConfig, appStatefulSettings.gridButtonSettings);
        var iconF = tpl._2;
        var cloneIsNew = appStatefulSettings.isNew;
        var cloneName = appStatefulSettings.gridButtonSettings.name;
        gamePlaceSpot.gameObject.SetActive(true);
        texture2dQueue.enqueue(tpl);
        return new GamePlaceBinding.Init(gamePlaceSpot, iconF, cloneName, cloneIsNew);
      }

      /// <summary>
      /// Closes any current popup first, so at most one popup is alive.
      /// </summary>
      public void openGame(ObroVia.Data.XPromoGridButtonSettings buttonSetting, Future<Texture2D> iconF, BackButtonBehavior backBehavior) {
        closeSelectedGamePopup();
        selectedGamePopup = some(new SelectedGamePopup.Init(backing._selectedGamePopup, buttonSetting, iconF, analytics, backBehavior));
      }

      public override bool backButtonEnabled(GameFlavor flavor) => false;
      public override GameObject gameObject => backing.gameObject;

      [PublicAPI]
      public class Init : ForwardedScreen<InitBase>, IUsableScreen {
        readonly IUsableScreen switchFrom;

        public Init(
          InitBase backing, IUsableScreen switchFrom, Option<ScreenEventMoreGamesClicked.XPromoGameData> gameToOpen
        ) : base(backing) {
          this.switchFrom = switchFrom;
          // A game passed in is opened at once with BACK_TO_HOME_SCREEN, so back leaves the screen
          // rather than only closing the popup.
          foreach (var data in gameToOpen)
            this.backing.openGame(data.settings, data.iconF, BackButtonBehavior.BACK_TO_HOME_SCREEN);
        }

        public override void onBecomeActive() {
          base.onBecomeActive();
          // Reports the screen this one was switched from, by its analytics name.
          backing.analytics.report(
            new ObroVia.Analytics.AE_XPromo_ListingOpened(switchFrom.analyticsScreenName())
          );
        }
      }

      /// <summary>
      /// Each switch creates a new wrapper around the same InitBase, so built buttons and popup
      /// state carry over.
      /// </summary>
      public InitBase.Init switchTo(
        IUsableScreen switchFrom,
        Option<ScreenEventMoreGamesClicked.XPromoGameData> gameToOpen
      ) => new InitBase.Init(this, switchFrom, gameToOpen);
    }
  }
}

/*
 * Adapts the shared screen flow to the advanced game type by gating level loads on a fuel model
 * built from the advanced settings and game data. After the base init, the level-select screen is
 * kept in its advanced form so its refill and level-info panels can be opened from here. Each
 * screen hands the model to its advanced elements. Refill clicks are routed by mode to a free
 * refill, a billing purchase or a rewarded ad. A level load is refused when fuel is zero, and fuel
 * is spent only after a load succeeds.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks;
using Assets.Code.Cars;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Sounds;
using com.beltelor.ObroVia.Components.MouseCursor;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Init {
  // ReSharper disable once InconsistentNaming
  public class ScreensInitPartAdvanced : ScreensInitPart {

    public readonly DataForGameTypeAdvanced gameData;
    public readonly AdvancedGameModel model;
    public Screens.Forwarded.LevelSelectScreenAdvanced.Init levelSelect { get; private set; }

    public ScreensInitPartAdvanced(
      ScreensInitPartArgs baseArgs, DataForGameTypeAdvanced gameData, Configuration.AdvancedMotoGameConfig gameConfig
    ) : base(baseArgs, ImmutableList<IScreen>.Empty) {
      this.gameData = gameData;
      // The model is created once here and shared by every advanced screen element through
      // runOnEveryScreen.
      model = new AdvancedGameModel(gameConfig.advancedSettings, gameData);
    }

    public override void init(
      Camera canvasCamera,
      ControllerMouseCursor.Init controllerMouseCursor,
      IRxRef<bool> cmcInScreens,
      DataCollectionAllowed dataCollectionAllowed
    ) {
      base.init(canvasCamera, controllerMouseCursor, cmcInScreens, dataCollectionAllowed);
      // The cast throws if the level-select screen is not the advanced Init type.
      levelSelect = (Screens.Forwarded.LevelSelectScreenAdvanced.Init) screens.levelSelect.value;
    }

    protected override void runOnEveryScreen(IScreen screen) {
      base.runOnEveryScreen(screen);
      // Passing true makes Unity include inactive children, so hidden panels also receive the
      // model.
      foreach (var screenElement in screen.gameObject.GetComponentsInChildren<IAdvancedScreenElement>(true)) {
        screenElement.initAdvanced(model);
      }
    }

    protected override void onLevelCompleted(LevelCompletedData data) {
      // Fuel is granted only for a win, and only when the model's rewardFuelOnWin flag is set.
      if (data.won && model.rewardFuelOnWin) model.gotFuel();
      base.onLevelCompleted(data);
    }

    protected override bool handleScreenEvent(ScreenEvent evt) {
      // The loop body runs at most once, and only for a refill click. Any other event falls
      // through to the base handler.
      foreach (var refillClick in F.opt(evt as ScreenEventRefillClicked)) {
        if (refillClick.mode == ScreenEventRefillClicked.Mode.Free) 
          model.fullRefill();
        else if (refillClick.mode == ScreenEventRefillClicked.Mode.Buy) {
          // The nested option is flattened, so an absent billing value and an unsupported one both
          // show the connection dialog. Otherwise the refill runs only after a purchase that
          // reports success.
          iab.billingSupported.value.flatMap(_ => _).voidFold(() =>
            dialogFactory.createShortInfo(
              "Connection problem.\nTry again later.", "Close", ModalDialog.ButtonColor.ORANGE
            ), _iab =>
            PurchasesInitPart.purchaseItem(
              sc, false, analytics, _iab, gameData.refillFuel, screens, dialogFactory
            ).onComplete(success => { if (success) model.fullRefill(); })
          );
        }
        else if (refillClick.mode == ScreenEventRefillClicked.Mode.WatchAd)
          adsPart.ads.value.flatMap(_ => _.showRewarded(refillClick.analyticsScreenName)).voidFold(
            () => dialogFactory.createShortInfo("No videos available.\nTry again later.", "Close", ModalDialog.ButtonColor.ORANGE),
            result => result.videoWatched.onComplete(success => {
              // Only the ad path grants fuel and closes the refill panel itself, and only when the
              // video was fully watched.
              if (success) {
                model.gotFuel();
                levelSelect.hideRefillPanel();
              }
            })
          );
        else {
          // An unrecognised mode is logged and reported as unhandled by returning false.
          Log.error($"Unknown mode '{refillClick.mode}' for {refillClick}!");
          return false;
        }
        // Handled refill clicks never reach the base handler.
        return true;
      }
      return base.handleScreenEvent(evt);
    }

    protected override void nextLevel() {
      sc.realBack();
      // The next level is shown in the info panel of the level-select screen that realBack returns
      // to, rather than being loaded directly.
      levelSelect.showLevelInfoPanel(selectedLevelNumber.next);
    }

    protected override bool loadSelectedLevel() {
      // At zero fuel the player is sent back to level select with the refill panel open, and no
      // load is attempted.
      var noFuel = model.currentFuel.value == 0;
      if (noFuel) {
        sc.backTo(screens.levelSelect.value);
        levelSelect.showRefillPanel();
        return false;
      }
      var success = base.loadSelectedLevel();
      // Fuel is spent after the base load reports success, so a failed load costs nothing.
      if (success) model.useFuel();
      return success;
    }
  }
}

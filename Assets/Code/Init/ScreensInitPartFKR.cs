/*
 * Extends the shared screen flow for the FKR game type with a coin economy: a lottery, coin and
 * box purchase screens, daily rewards and voice-overs. The constructor stores its collaborators
 * and passes the four extra screens to the base. init runs after the base setup. It completes the
 * buy-screen promise, registers daily-reward console commands, wires the box button to the buy-box
 * screen and hooks voice-over sounds. Screen events are offered to the base first, and box clicks
 * become either the lottery or a not-enough-coins prompt. Each screen change sets the visibility
 * of the coin view, box button and back button and plays any per-screen voice-over.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Cars;
using Assets.Code.Currency;
using Assets.Code.Daily;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.Lottery;
using Assets.Code.Sounds;
using com.beltelor.ObroVia.Components.MouseCursor;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using Rnd = System.Random;

namespace Assets.Code.Init {
  /**
   * FKR-specific screens
   **/
  public class ScreensInitPartFKR : ScreensInitPart {

    private readonly GameCoinsView gameCoinsView;
    private readonly DataForGameTypeFKR gameData;
    private readonly ImmutableArray<ScreensEnum> screensToShowBuyBoxButton;

    private GameCoinsModel gameCoins => gameModel.gameCoins;
    private GameFreeBoxesModel gameFreeBoxesModel => gameModel.gameFreeBoxes;
    private DailyRewardsModel dailyRewardsModel => gameModel.dailyRewardsModel;

    private readonly Currency.BuyBoxButton.Init lotteryButton;
    private readonly LotteryScreen.Init lotteryScreen;
    private readonly Configuration.FKRsGameConfig gameConfig;
    private readonly FKRsStateModel gameModel;
    private readonly Daily.DailyRewards.Init dailyRewards;

    public readonly BuyCoinsScreen.Init  buyCoinsScreen;
    public readonly BuyBoxScreen.Init    buyBoxScreen;

    private readonly Promise<IRxVal<bool>> inBuyScreenPromise;

    /// <summary>
    /// True only when the first-session experience is enabled and this is the first session.
    /// </summary>
    private bool disableDailyRewards {
      get { return useFirstSessionExperience && gamePrefs.firstSession; }
    }

    protected override IUsableScreen onStartClickChangeScreen {
      get {
        // If a daily reward is available outside a first session, the base target is passed
        // through dailyRewards.updateForChangeScreen. Otherwise the base target is used unchanged.
        if (!dailyRewardsModel.isDailyRewardAvailable || disableDailyRewards)
          return base.onStartClickChangeScreen;
        return dailyRewards.updateForChangeScreen(base.onStartClickChangeScreen);
      }
    }

    // Constructor
    public ScreensInitPartFKR(
      ScreensInitPartArgs baseArgs,
      DataForGameTypeFKR gameData, Configuration.FKRsGameConfig gameConfig, FKRsStateModel gameModel,
      GameCoinsView gameCoinsView,
      LotteryScreen.Init lotteryScreen, 
      BuyCoinsScreen.Init buyCoinsScreen, 
      BuyBoxScreen.Init buyBoxScreen, 
      Daily.DailyRewards.Init dailyRewards,
      Promise<IRxVal<bool>> inBuyScreenPromise, 
      Currency.BuyBoxButton.Init buyBoxButton
    ) : base(
      baseArgs,
      new IUsableScreen[] { lotteryScreen, buyCoinsScreen, buyBoxScreen, dailyRewards }
    )  {
      this.gameData = gameData;
      this.gameCoinsView = gameCoinsView;

      this.lotteryScreen = lotteryScreen;
      this.buyCoinsScreen = buyCoinsScreen;
      this.buyBoxScreen = buyBoxScreen;
      this.inBuyScreenPromise = inBuyScreenPromise;

      this.gameConfig = gameConfig;
      this.gameModel = gameModel;

      this.dailyRewards = dailyRewards;

      // The field named lotteryButton holds the buy-box button passed in.
      lotteryButton = buyBoxButton;
      screensToShowBuyBoxButton = gameConfig.coins.screensToShowBuyBox;
    }

    public override void init(
      Camera canvasCamera, ControllerMouseCursor.Init controllerMouseCursor, IRxRef<bool> cmcInScreens,
      DataCollectionAllowed dataCollectionAllowed
    ) {
      base.init(canvasCamera, controllerMouseCursor, cmcInScreens, dataCollectionAllowed);

      // The promise receives a live flag that is true whenever the active screen is BuyCoins.
      inBuyScreenPromise.complete(sc.active.map(s => s.screenType == ScreensEnum.BuyCoins));

      // Registration is deferred to the console's onShow event, so it runs each time the console
      // is shown.
      DConsole.instance.onShow += dc => {
        DConsoleRegistrar cons = dc.registrarFor("DailyRewards");
        dailyRewardsModel.registerDConsole(cons, dailyRewards, sc);
      };

      lotteryButton.uiClick.subscribe(_ => {
        // Clicks are ignored while the lottery screen is active.
        if (sc.active.value.screenType == ScreensEnum.Lottery) return;

        analytics.report(new AE_UIButtonClick("Lottery button clicked", selectedWorld.value.name));
        // The settings and box buttons are hidden before the screen changes. screenChanged then
        // decides the box button's visibility for the buy-box screen.
        settingsButton.gameObject.SetActive(false);
        lotteryButton.setActive(false);
        
        sc.changeScreen(buyBoxScreen);
        buyBoxScreen.showAnimated(lotteryButton.transform, gameFreeBoxesModel.isFreeBoxAvailable);
      });

      
      // Voice overs for levels
      foreach (SoundModule sounds in gameData.voiceOver) {
        // Voice over for new level selection
        screens.levelSelect.flatMap(_ => _.levelStart).subscribe(_ => stopAndPlaySound(sounds.levelSelectedSound, true));

        // Voice over for level finish
        foreach (Screens.Forwarded.LevelFinishedScreenWithCoins.Init lfs in F.opt(screens.levelFinished.value as Screens.Forwarded.LevelFinishedScreenWithCoins.Init)) {
          // One sequence is shared by both subscriptions, so the box-shown and box-opened sounds
          // play through the same SoundSequence. This wiring exists only when the level-finished
          // screen is the coins variant.
          var sequence = new SoundSequence();
          lfs.onBoxShown.subscribe(_ => {
            foreach (var boxShownSound in sounds.boxShownSound) {
              sequence.play(boxShownSound);
            }
          });
          lfs.onBoxOpened.subscribe(_ => {
            // The fold picks the car sound for the first case and the coins sound for the second,
            // and the loop plays whatever that value holds.
            var wonSound = 
              _.fold(__ => sounds.wonCarSound, __ => sounds.wonCoinsSound);
            foreach (
              var sound in wonSound
            ) { sequence.play(sound); }
          });
        }
      }
    }

    protected override bool handleScreenEvent(ScreenEvent evt) {
      // Only events the base leaves unhandled reach the checks below.
      if (base.handleScreenEvent(evt)) return true;
      if (evt is ScreenEventBuyBoxClicked) {
        // With a box price of 100, 120 coins opens the lottery. With 80 coins and no free box, the
        // event is rewritten to ScreenEventNeedMoreCoins and handled by the next check.
        if (gameCoins.coins >= gameConfig.coins.lottery.boxPrice || gameFreeBoxesModel.isFreeBoxAvailable) {
          sc.changeScreen(lotteryScreen);
          lotteryScreen.play();
          return true;
        }
        evt = ScreenEventNeedMoreCoins.instance;
      }
      if (evt is ScreenEventNeedMoreCoins) {
        // The buy-coins offer appears only when the nested billing option holds a value. A
        // confirmed dialog then moves to the buy-coins screen.
        if (iab.billingSupported.value.flatten().isSome) {
          BuyBoxScreen.notEnoughCoinsDialog(dialogFactory)
            .onComplete(result => { if (result) sc.changeScreen(buyCoinsScreen); });
        }
        else {
          // Inform user that the IAB is disabled
          BuyBoxScreen.notEnoughCoinsInfo(dialogFactory);
        }
        // Both branches count the event as handled.
        return true;
      }
      return false;
    }

    protected override void screenChanged(IUsableScreen screen) {
      base.screenChanged(screen);

      // The coin view is shown only on these seven screen types and hidden on all others.
      gameCoinsView.gameObject.SetActive(
        screen.screenType == ScreensEnum.Lottery ||
        screen.screenType == ScreensEnum.BuyCoins ||
        screen.screenType == ScreensEnum.BuyBox ||
        screen.screenType == ScreensEnum.BuyCar ||
        screen.screenType == ScreensEnum.CarUnlock ||
        screen.screenType == ScreensEnum.CarSelect ||
        screen.screenType == ScreensEnum.WorldUnlock
      );

      foreach (var sounds in gameData.voiceOver) {
        switch (screen.screenType) {
          case ScreensEnum.Start:
            // Only the start-screen sound is delayed, by startSoundDelay. The car and level screen
            // sounds play at once.
            ASync.WithDelay(sounds.startSoundDelay, () => 
              stopAndPlaySound(sounds.startScreenSound, true)
            );
            break;
          case ScreensEnum.CarSelect:
            stopAndPlaySound(sounds.carScreenSound, false);
            break;
          case ScreensEnum.LevelSelect:
            stopAndPlaySound(sounds.levelScreenSound, false);
            break;
        }
      }


      // True when the selected world has at least one car skin that is not unlocked.
      var canUnlockNewCar = selectedWorld.value.carsSkinModels.Where(_ => !_.isUnlocked.value).ToList().Count > 0;
      // The box button appears only on the configured screens and only while a car remains to
      // unlock. This decision replaces the hiding done in the click handler.
      var showBuyBox = screen.isScreenNameInList(screensToShowBuyBoxButton) && canUnlockNewCar;
      lotteryButton.setActive(showBuyBox);
      backButton.gameObject.SetActive(screen.backButtonEnabled(gameFlavor));
    }

    protected override Option<Tpl<GameCoinsModel, GameCoinsView>> gameCoinsTpl {
      // Always returns Some, giving the base this game type's coins model and view.
      get { return F.t(gameCoins, gameCoinsView).some(); }
    }
  }
}

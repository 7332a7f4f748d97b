/*
 * Wires the menu screens, the screen controller, banner and offerwall visibility, and level
 * loading into one flow. The constructor stores the shared arguments. `init` builds the screen
 * binding and `ScreenController`, then subscribes the UI clicks that set the selected world, car
 * and level number and call `loadSelectedLevel`. `loadLevel` moves `loadState` from MENU to
 * LOADING and loads the scenes. When `Level.onLevelStart` fires it moves to PLAYING, and
 * `afterLevelLoad` builds the play screen and routes level completion to `onLevelCompleted`.
 * `screenChanged` runs on every active-screen change and returns the state to MENU on any screen
 * other than Play. `init` must run before any events arrive, because it sets `sc`, `screens`,
 * `backButton` and `settingsButton`.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Cars;
using Assets.Code.Configuration;
using Assets.Code.Currency;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Screens.Unlock;
using Assets.Code.Sounds;
using Code;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Components.MouseCursor;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Scene=UnityEngine.SceneManagement.Scene;

namespace Assets.Code.Init {
  /// <summary>
  /// Subclasses supply extra screens and may override the virtual hooks (screen changes, event
  /// handling, level progression, coin model). This base keeps the selection state (world, car,
  /// level number) and the load-state machine that prevents a second load while one is in progress.
  /// </summary>
  public abstract class ScreensInitPart {
    /// <summary>
    /// Null until init runs; nearly every handler below dereferences it.
    /// </summary>
    public ScreenController sc { get; private set; }
    public Option<CarsSkinModel> selectedCar { get; private set; }
    public IRxRef<WorldModel> selectedWorld { get; }

    protected readonly ScreensInitPartArgs args;
    private Subject<ScreenEvent> eventStream => args.eventStream;
    public bool useParentalGate => args.useParentalGate;
    protected bool useFirstSessionExperience => args.useFirstSessionExperience;
    protected LORVARELAnalytics analytics => args.analytics;
    protected ITLPIAB iab => args.iab;
    protected DialogFactory dialogFactory => args.dialogFactory;
    protected TryMoreGamesLORVARELModule.Init moreGames { get; private set; }
    public ScreensBinding.Init screens { get; private set; }
    private RateUs rateUs => args.rateUs;
    protected RectTransform additionalButtonsPanel => args.additionalButtonsPanel;
    private DataForGameType gameData => args.gameData;
    public GameFlavor gameFlavor => args.gameFlavor;
    private ImmutableArray<WorldModel> wModels => args.wModels;
    protected GamePrefs gamePrefs => args.gamePrefs;
    /// <summary>
    /// Starts as a default LevelNumber and is overwritten by the first-session start path, level
    /// select and nextLevel before loadSelectedLevel reads it.
    /// </summary>
    protected LevelNumber selectedLevelNumber = new LevelNumber();
    /// <summary>
    /// Drives the loading screen's active state and, together with the pause state, whether the
    /// controller cursor is shown.
    /// </summary>
    readonly IRxRef<bool> loadingActive = RxRef.a(false);
    /// <summary>
    /// Used while a screen with a background is active; defaultCullingMask holds the play camera's
    /// own mask, captured in init, for all other screens.
    /// </summary>
    private readonly int menuCullingMask = SRLayers.Menu.mask;
    readonly IRxRef<bool> isStartScreen = RxRef.a(false);
    protected AdsInitPart adsPart => args.adsPart;
    Ferr2DT_PathTerrain menuTerrain => args.menuTerrain;
    /// <summary>
    /// Combined with banner and offerwall state to decide whether the cross-promo button on the
    /// start screen is visible.
    /// </summary>
    private readonly IRxRef<bool> doShowOfferwallButton = RxRef.a(false);
    readonly IRxRef<bool> isBannerShowing = RxRef.a(false);
    /// <summary>
    /// One-based level-load counts at which the config and ads subsystems are asked to initialise.
    /// A value of 3 means the third finished load and every later one calls tryInit.
    /// </summary>
    private readonly uint loadLORVARELConfigAt;
    private readonly uint loadLORVARELAdsAt;
    private IDelayedInitSubsystem<LORVARELConfig> lorvarelConfig => args.lorvarelConfig;
    protected readonly IEnumerable<IScreen> additionalScreens;
    AudioSource voiceOver;
    /// <summary>
    /// True when there is exactly one world; in that case Start skips world selection and goes
    /// straight to car selection.
    /// </summary>
    private readonly bool singleLevelPack;
    /// <summary>
    /// Incremented only in afterLevelLoad, so it counts loads that reached Level.onLevelStart, not
    /// load attempts.
    /// </summary>
    private uint levelsLoaded = 0;
    /// <summary>
    /// MENU is the only state in which loadLevel proceeds. LOADING is set while scenes load,
    /// PLAYING once the level start handler runs, and screenChanged resets it to MENU on any
    /// non-Play screen.
    /// </summary>
    LoadState loadState = LoadState.MENU;
    private enum LoadState : byte { MENU, LOADING, PLAYING }

    int defaultCullingMask;

    protected RectTransform settingsButton;
    protected RectTransform backButton;

    protected ScreensInitPart(ScreensInitPartArgs args, IEnumerable<IScreen> additionalScreens) {
      this.args = args;
      this.additionalScreens = additionalScreens;
      selectedWorld = args.selectedWorld;
      loadLORVARELConfigAt = args.gameConfigCommon.init.initLORVARELConfigAtNthLevelLoad;
      loadLORVARELAdsAt = args.gameConfigCommon.init.initLORVARELAdsAtNthLevelLoad;
      singleLevelPack = wModels.Length == 1;
      // Rate-us is set up in the constructor, so it is ready before init wires the level-finished
      // screen's showRateUs to it.
      rateUs.init(lorvarelConfig.future, args.gameConfigCommon, dialogFactory.pool);
    }

    public virtual void init(
      Camera canvasCamera,
      ControllerMouseCursor.Init controllerMouseCursor,
      IRxRef<bool> cmcInScreens,
      DataCollectionAllowed dataCollectionAllowed
    ) {
      {
        // Built first because its screens are merged into the screen set handed to ScreensBinding
        // below.
        moreGames = new TryMoreGamesLORVARELModule.Init(
          gameData.tryMoreGamesLORVARELModule,
          analytics,
          args.lorvarelXPromoConfig,
          eventStream,
          canvasCamera,
          controllerMouseCursor.cursorPosition,
          gameData.voiceOver.flatMap(sm => sm.finishedAllLevels)
        );

        // Subclass screens come first, followed by the more-games module screens.
        var screens = additionalScreens.Concat(moreGames.screens);

        this.screens = new ScreensBinding.Init(
          args.screens,
          screens,
          startScreen => new StartScreen.Init(
            startScreen,
            args.lorvarelXPromoConfig,
            gameData.logoUiPrefab,
            wModels[0].binding.playIcon,
            analytics,
            eventStream,
            args.ggPromotion
          ),
          settingsScreen => new SettingsScreen.Init(
            settingsScreen, iab, args.analytics, eventStream
          ),
          parentalGate => new ParentalGateScreen.Init(
            parentalGate, analytics, dialogFactory, eventStream
          ),
          wModels, selectedWorld, analytics, args.gameConfig, args.gameConfigCommon,
          adsPart.ads,
          runOnEveryScreen,
          eventStream,
          gameData.gamePrefabs.pausePrefab,
          gameCoinsTpl.map(_ => _._1),
          gameData.voiceOver.flatMap(sm => sm.watchAdToGetMoreCoins),
          canvasCamera,
          controllerMouseCursor.cursorPosition,
          dataCollectionAllowed,
          dialogFactory,
          args.carUnlocksController,
          args.ggPromotion
        );
      }

      sc = new ScreenController(this.screens, analytics, eventStream, args.ignoreBackPresses);
      // Mirrors each active screen into a global setting as its string name.
      sc.active.subscribe(screen => LORVARELSettings.currentScreen = screen.ToString().some());

      // Captured before any screen change, so screenChanged can restore it after background
      // screens swap in the menu mask.
      defaultCullingMask = this.screens.play.camera.cullingMask;
      
      loadingActive.subscribe(this.screens.loading.gameObject.SetActive);
      this.screens.loading.loadingText.sprite = gameData.loadingText;

      // Cloned into the additional buttons panel; its visibility is set per screen in
      // screenChanged.
      backButton = gameData
        .gamePrefabs
        .backButton
        .clone(parent: additionalButtonsPanel);
      backButton.gameObject.uiClick().subscribe(_ => {
        analytics.report(new AE_UIButtonClick("Back"));
        sc.userClickedBack();
      });

      // On a first session with no races yet, the menus are skipped: the world's first car and
      // level 1 are chosen and loaded at once. Otherwise Start goes to world or car select through
      // onStartClickChangeScreen.
      this.screens.start.start.onClick.subscribe(_ => {
        analytics.report(new AE_UIButtonClick("Start"));
        if (gamePrefs.firstSession && gamePrefs.racesSinceInstallation == 0) {
          selectedCar = selectedWorld.value.currentWorldCarsSkinModels[0].some();
          selectedLevelNumber = new LevelNumber(1);
          loadSelectedLevel();
        } 
        else sc.changeScreen(onStartClickChangeScreen);
      });

      // Locked cars are ignored. The screen changes to level select immediately while the car
      // sprites load asynchronously; the select sound plays when they complete and replaces any
      // running voice-over.
      this.screens.carSelect.flatMap(_ => _.carClick).subscribe(car => {
        if (!car.isUnlocked.value) return;
        
        selectACar(car);
        var carSprites = car.prefab.loadCarSpritesAsync()._2;
        carSprites.onComplete(sprites => stopAndPlaySound(sprites.carSelectSound));
        sc.changeScreen(this.screens.levelSelect.value);
        analytics.report(new AE_CarSelected(car.iapData.uniqueId));
      });
      this.screens.levelFinished.flatMap(_ => _.selectNewCar).subscribe(selectACar);
      // Clicks count only while world select is active. A world is playable if unlocked or
      // timed-unlocked. A locked world opens the unlock screen when it has active buttons,
      // otherwise a short info dialog.
      this.screens.worldSelect.worldClick.subscribe(w => {
        if (sc.active.value != this.screens.worldSelect) return;

        selectedWorld.value = w;
        bool isUnlocked = w.isUnlocked || w.isUnlockedTimed;
        analytics.report(new AE_WorldSelected(selectedWorld.value.name, !isUnlocked));
        if (isUnlocked) { 
          sc.changeScreen(onWorldSelectClickChangeScreen); 
        } else { 
          if (this.screens.worldUnlock.hasActiveButtons) {
            sc.changeScreen(this.screens.worldUnlock);
          } else {
            dialogFactory.createShortInfo("No connection to the Internet");
          }
        }
      });
      // Buy-all content starts hidden on the buy-whole-game screens and on world select.
      this.buyAllSetActive(false, false, this.screens);
      // Levels the world refuses to play are ignored; otherwise the number is stored and loading
      // starts.
      this.screens.levelSelect.flatMap(_ => _.levelStart).subscribe(level => {
        if (!selectedWorld.value.canPlayLevel(level)) return;
        selectedLevelNumber = (LevelNumber) level;
        loadSelectedLevel();
      });
      // Only the first unblocked event in a frame is handled, so two events fired in the same
      // frame cause one reaction. Blocked events are only logged and do not advance the frame
      // marker.
      int lastScreenEventFrame = int.MinValue;
      var blockScreenEvents = sc.active.flatMap(s => s.blockScreenEvents);
      sc.eventStream.subscribe(e => {
        if (blockScreenEvents.value) {
          if (Log.isDebug) Log.rdebug($"Screen Controller event blocked: {e}");
        } else {
          if (lastScreenEventFrame == Time.frameCount) return;
          lastScreenEventFrame = Time.frameCount;
          if (Log.isDebug) Log.rdebug($"Screen Controller event: {e}");
          var handled = handleScreenEvent(e);
          if (!handled) Log.error($"Unhandled screen event: {e}");
        }
      });
      
      isBannerShowing.value = false;

      settingsButton = this.screens.start.settings;
      settingsButton
      .gameObject.uiClick().subscribe(_ => sc.changeScreen(this.screens.settings));
      
      {
        // No-ads stays hidden unless ads allow it, billing is supported and nothing was ever
        // purchased; the zip re-evaluates whenever any of the three changes.
        var noAds = this.screens.settings.noAds;
        noAds.gameObject.SetActive(false);
        args.adsPart.canShowNoAds
          .zip(
            iab
            .billingSupported.toRxVal().map(a => a.flatten().isSome),
            args.somethingEverPurchased)
          .subscribe(t => t.ua((_canShowNoAds, billingSupported, somethingEverPurchased) => 
            noAds.gameObject.SetActive(_canShowNoAds & billingSupported & !somethingEverPurchased)));
      }

      this.screens.settings.close.onClick.subscribe(_ => {
        analytics.report(new AE_UIButtonClick("Close Settings"));
        sc.userClickedBack();
      });
      
      // Shows an interstitial only once the ads future has completed; before that the option is
      // empty and nothing happens.
      this.screens.levelFinished.flatMap(_ => _.showInterstitial).subscribe(_ => {
        foreach (var ads in adsPart.ads.value) ads.showInterstitial(screens.levelFinished.value.analyticsScreenName());
      });
      this.screens.levelFinished.flatMap(_ => _.showRateUs).subscribe(_ => rateUs.show(false));
      
      sc.active.subscribe(screenChanged);
      // Background screens move the play camera to the selected world's menu position. Zipping
      // with selectedWorld also repositions it when the world changes while such a screen is
      // active.
      sc.active.zip(selectedWorld).subscribe(t => {
        var screen = t._1;
        var worldModel = t._2;
        if (screen.useBackground) {
          this.screens.play.camera.transform.position = worldModel.binding.menuCameraPosition;
        }
      });
      // The start screen's cross-promo shows only with no banner, no offerwall button, no loaded
      // offerwall and a more-games URL present.
      isBannerShowing
        .zip(
          doShowOfferwallButton,
          adsPart.offerwallF.toRxVal()
        )
        .subscribe(tpl => {
          var isShowing = tpl._1;
          var @do = tpl._2;
          var ow = tpl._3;
          this.screens.start.setTLPXPromoVisible(
            !isShowing && !@do && !ow.isSome && GeneratedBuildInfo.moreGamesUrl.isSome
          );
        });

      adsPart.ads.onComplete(ads => {
        ads.bannerShowing.subscribe(args.adnetIdentifierFields.setFieldsToAdNet);
      });

      // False while no PlayScreen instance exists and true only in the PLAYING pause state; the
      // cursor is shown when neither playing nor loading.
      var isPlaying = RxVal.optFlatMap(
        PlayScreen.rxInstance.map(rx => rx.map(levelInit => levelInit.pauseState)),
        a => a
      ).map(opt => opt.fold(false, ps => ps == PlayUI.PauseState.PLAYING));
      var showCursor = isPlaying
        .zip(loadingActive)
        .map(t => t.ua((_isPlaying, _loadingActive) => !_isPlaying && !_loadingActive));
      showCursor.subscribe(show => cmcInScreens.value = show);
    }

    public void selectACar(CarsSkinModel car) => this.selectedCar = car.some();

    /// Called when new screen is shown.
    protected virtual void runOnEveryScreen(IScreen screen) { }

    /// <summary>
    /// Banner state is computed before the offerwall block, because the offerwall only appears on
    /// screens without a banner. The Start screen also resets the world to the first one.
    /// </summary>
    protected virtual void screenChanged(IUsableScreen screen) {
      if (screen.screenType == ScreensEnum.Start) selectedWorld.value = wModels[0];
      bool showBanner = screen.isScreenNameInList(adsPart.showBannerScreens);
      isStartScreen.value = screen is IStartScreen;
      Option<LorvarelOfferwall> showOfferwallOnScreen = adsPart
        .offerwallF.value.filter(ow =>
          args.gameConfigCommon.general.showOfferwallScreens.get(screen.screenType)
            .exists(opts => opts.shouldShowOfferwall(ow))
        );

      /* BANNER ADS */
      {
        foreach (var lorvarelAds in adsPart.ads.value) {
          if (showBanner) {
            // On banner screens, a new banner is requested only if none is showing or a refresh is
            // forced; isBannerShowing records whether showBanner returned a value.
            if (!isBannerShowing.value || adsPart.alwaysRefreshBanner) 
              isBannerShowing.value = lorvarelAds.showBanner(screen.analyticsScreenName()).isSome;
          }
          else {
            lorvarelAds.hideBanner();
            isBannerShowing.value = false;
          }
        }
      }

      /* OFFERWALL ADS */
      foreach (var ow in adsPart.offerwallF.value) {
        // The offerwall object is active only for the left variant, on a configured screen, with
        // no banner.
        adsPart.offerwall.gameObject.SetActive(ow.fns.isLeft && !showBanner && showOfferwallOnScreen.isSome);

        if (!showBanner) {
          doShowOfferwallButton.value = showOfferwallOnScreen.isSome;

          // The left branch repositions the offerwall for play versus menu; the right branch
          // toggles the SDK. On banner screens this block is skipped, so doShowOfferwallButton
          // keeps its previous value.
          ow.fns.voidFold(gameFns => {
            if (doShowOfferwallButton.value) {
              var isPlay = screen.screenType == ScreensEnum.Play;
              adsPart.offerwall.setPosition(isPlay);
            }
          }, sdk => {
            sdk.setEnabled(doShowOfferwallButton.value);
          });
        }
      }

      if (screen.screenType != ScreensEnum.LevelFinished) rateUs.hide();

      // Before the ads future completes this defaults to false, so no-ads remains allowed.
      bool suicided = adsPart.ads.value.map(ads => ads.suicided).getOrElse(false);

      adsPart.canShowNoAds.value = !suicided;
      settingsButton.gameObject.SetActive(screen.screenType == ScreensEnum.Start);
      menuTerrain.gameObject.SetActive(screen.useBackground);
      screens.play.camera.cullingMask = screen.useBackground ? menuCullingMask : defaultCullingMask;

      // Leaving Play re-arms loadLevel; showing any non-Play screen during LOADING also resets it.
      if (screen.screenType != ScreensEnum.Play) loadState = LoadState.MENU;
      backButton.gameObject.SetActive(screen.backButtonEnabled(gameFlavor));
    }

    /// <summary>
    /// The world records the result and returns its advance result. racesSinceInstallation is
    /// bumped by newRace in loadSelectedLevel, so after the first race it equals 1 and the
    /// first-session variant is shown.
    /// </summary>
    protected virtual void onLevelCompleted(LevelCompletedData data) {
      var advancedResult = selectedWorld.value.levelCompleted(selectedLevelNumber, data);
      bool showFirstSession =
        useFirstSessionExperience &&
        gamePrefs.firstSession && 
        gamePrefs.racesSinceInstallation == 1;
      screens.levelFinished.value.prepareForShowing(
        selectedLevelNumber, data, advancedResult, showFirstSession
      );
    }

    protected virtual Option<Tpl<GameCoinsModel, GameCoinsView>> gameCoinsTpl => F.none<Tpl<GameCoinsModel, GameCoinsView>>();

    /// <summary>
    /// Checks event types in order and the first match wins; returning false makes init log the
    /// event as unhandled.
    /// </summary>
    protected virtual bool handleScreenEvent(ScreenEvent evt) {
      foreach (var changeToScreen in F.opt(evt as ScreenEventChangeToScreen)) {
        sc.changeScreen(changeToScreen.screen); return true;
      }
      if (evt is ScreenEventRestartClicked) {
        sc.backTo(screens.levelSelect.value);
        loadSelectedLevel();
        return true;
      }
      if (evt is ScreenEventHomeClicked) {
        sc.backTo(screens.start);
        return true;
      }
      if (evt is ScreenEventCarSelectClicked) { 
        sc.backTo(screens.carSelect.value); 
        return true; 
      }
      if (evt is ScreenEventNextLevelClicked) {
        // Past the last level, the current screen is popped and the finished-all-levels screen is
        // shown. With 10 levels, finishing level 10 shows that screen, while level 9 calls
        // nextLevel to load 10.
        if (selectedLevelNumber.value >= selectedWorld.value.binding.numberOfLevels) {
          sc.realBack();
          sc.changeScreen(moreGames.finishedAllLevels);
        }
        else {
          nextLevel();
        }
        return true;
      }
      foreach (var moreGamesClicked in F.opt(evt as ScreenEventMoreGamesClicked)) {
        // Falls back to opening the more-games URL in the browser when the module's screen is not
        // ready.
        if (this.moreGames.moreGamesScreen.isReady) {
          sc.changeScreen(this.moreGames.moreGamesScreen.switchTo(moreGamesClicked.fromScreen, moreGamesClicked.gameToOpen));
        }
        else {
          if (GeneratedBuildInfo.moreGamesUrl.isSome) {
            var url = GeneratedBuildInfo.moreGamesUrl.get;
            analytics.report(new AE_XPromo_ListingOpened(moreGamesClicked.fromScreen.analyticsScreenName()));
            Application.OpenURL(url);
          }
          else {
            if (Log.isError) Log.error("More games button clicked, but more games URL is None!");
          }
        }
        return true;
      }
      if (evt is ScreenEventSettingsButtonClick) { sc.changeScreen(this.screens.settings); return true; }
      if (evt is ScreenEventAboutButtonClick) { sc.changeScreen(this.screens.about); return true; }
      // Unwinds to the start screen, then moves forward as a normal Start click would, without the
      // first-session shortcut.
      if (evt is ScreenEventContinueClicked) {
        sc.backTo(screens.start);
        sc.changeScreen(onStartClickChangeScreen);
        return true;
      }

      foreach (var backClicked in F.opt(evt as ScreenEventBackClicked)) {
        sc.backToTag(backClicked.suitableScreenToGoToPredicate);
        return true;
      }

      return false;
    }

    /// <summary>
    /// World select when there are several worlds; car select when there is only one.
    /// </summary>
    protected virtual IUsableScreen onStartClickChangeScreen => 
      !singleLevelPack ?
        (IUsableScreen) screens.worldSelect :
        screens.carSelect.value;

    /// <summary>
    /// Acts only if the sound actually played: the previous voice-over is stopped and the new
    /// source kept. The flag lets it survive the next scene load.
    /// </summary>
    protected void stopAndPlaySound(Option<SoundInfo> sound, bool dontDestroyOnLoad = false) {
      foreach (var audioSource in sound.playIfSet()) {
        if (voiceOver) voiceOver.Stop();
        
        voiceOver = audioSource;
        if (dontDestroyOnLoad) Object.DontDestroyOnLoad(voiceOver.gameObject);
      }
    }

    protected virtual IUsableScreen onWorldSelectClickChangeScreen => this.screens.carSelect.value;

    protected virtual Option<CarBinding> selectedCarBinding => selectedCar.map(_ => _.prefab);

    protected virtual void nextLevel() {
      selectedLevelNumber = selectedLevelNumber.next;
      loadSelectedLevel();
    }

    /// <summary>
    /// Counts the race and reports analytics only when loadLevel accepted the request; returns
    /// false if a load is already running or a level is playing.
    /// </summary>
    protected virtual bool loadSelectedLevel() {
      var loaded = loadLevel(
        selectedLevelNumber, selectedWorld.value, carPhysics, selectedCarBinding, screens
      );
      if (loaded) gamePrefs.newRace();
      if (loaded) analytics.report(new AE_LevelStarted(selectedLevelLabel));
      return loaded;
    }
    string selectedLevelLabel => selectedWorld.value.getLevelLabel(selectedLevelNumber);

    /// <summary>
    /// Toggles buy-all content on the buy-whole-game screens and, with its own flag, on world
    /// select.
    /// </summary>
    public void buyAllSetActive(bool active, bool worldSelectActive, ScreensBinding.Init screens) {
      foreach (var screen in this.screens.buyWholeGameScreens)
        screen.buyAllContent.gameObject.SetActive(active);
      screens.worldSelect.buyAllContent.gameObject.SetActive(worldSelectActive);
    }

    private bool loadLevel(
      LevelNumber level, WorldModel world, BaseCar car, Option<CarBinding> carBinding,
      ScreensBinding.Init screens
    ) {
      if (loadState != LoadState.MENU) {
        if (Log.isInfo) Log.info($"Load level called in wrong state: {loadState}");
        return false;
      }

      // Measures load time for the debug log written once the level starts.
      var sw = new System.Diagnostics.Stopwatch();
      sw.Start();
      loadState = LoadState.LOADING;

      // Fire level started.
      world.levelStarted(level);

      // World gravity is applied before its scenes load.
      Physics2D.gravity = new Vector2(0, world.binding.gravity);

      loadingActive.value = true;
      var levelLabel = world.getLevelLabel(level);

      // Sceneception: load background and other stuff.
      var levelLoadData = world.getLevelLoadData(level);

      // wait until level is actually loaded.
      Act<Level> loadHandler = null;
      // The handler unsubscribes itself first, so it runs once per load; it is declared null
      // beforehand so the lambda can refer to itself. levelsLoaded is incremented later, so +1
      // gives this load's number. With config set to 2, the first load skips tryInit, and the
      // second and every later one call it.
      loadHandler = _ => {
        Level.onLevelStart -= loadHandler;
        var currentlyLoaded = levelsLoaded + 1;
        if (currentlyLoaded >= loadLORVARELConfigAt) {
          if (Log.isDebug) Log.rdebug(
            $"Trying to init LORVAREL Config at level load {currentlyLoaded}"
          );
          lorvarelConfig.tryInit();
        }
        if (currentlyLoaded >= loadLORVARELAdsAt) {
          if (Log.isDebug) Log.rdebug(
            $"Trying to init LORVAREL Ads at level load {currentlyLoaded}"
          );
          adsPart.subsystem.tryInit();
        }
        loadState = LoadState.PLAYING;
        // Car sprites for the chosen binding are loaded here; rightValue has a value only for the
        // block-data form of the level.
        afterLevelLoad(
          levelLabel, world, car, 
          carBinding.map(cb => F.t(cb, cb.loadCarSprites())), 
          level, screens, adsPart.bannerIsShowing, levelLoadData.rightValue
        );
        if (Log.isDebug) Log.rdebug($"Level {selectedLevelNumber.value} loaded in {sw.Elapsed}");
      };
      // Subscribed before any scene load starts, so the start event for this load reaches the
      // handler.
      Level.onLevelStart += loadHandler;
      // The left form loads one scene by name. The right form replaces the current scene with the
      // world scene, then loads each level scene additively; Distinct prevents loading a scene
      // twice when levels share it.
      levelLoadData.voidFold(
        name => SceneManager.LoadScene(name.value),
        data => {
          SceneManager.LoadScene(scenePathToName(data.worldDataScenePath));
          foreach (var scenePath in data
            .levelData.Select(_ => _.scenePath)
            .Distinct()
          ) {
            SceneManager.LoadScene(scenePathToName(scenePath), LoadSceneMode.Additive);
          }
        }
      );

      return true;
    }

    /// <summary>
    /// Keeps the last path segment without its extension, e.g. "Assets/Scenes/Desert.unity" becomes
    /// "Desert".
    /// </summary>
    static string scenePathToName(string path) =>
      path.Split('/').Last().ensureDoesNotEndWith(".unity");

    private void afterLevelLoad(
      string label, WorldModel world, BaseCar car,
      Option<Tpl<CarBinding, CarSprites>> carSprites,
      LevelId levelId, ScreensBinding.Init screens,
      IRxVal<bool> moveGUIUp,
      Option<WorldModel.BlockLevelData> levelLoadData
    ) {
      levelsLoaded++;
      loadingActive.value = false;
      screens.play.gameObject.SetActive(true);
      var levelInit = new PlayScreen.Init.LevelInit(
        screens.play, car, carSprites, world.binding, label, levelId, moveGUIUp, eventStream,
        levelLoadData
      );
      // If the world is neither unlocked nor timed-unlocked when the level ends, the player goes
      // back to world select, then the unlock screen with a "Time over" notice; otherwise level
      // finished is shown.
      levelInit.finished.subscribe(data => {
        onLevelCompleted(data);
        if (!selectedWorld.value.isUnlocked && !selectedWorld.value.isUnlockedTimed) {
          sc.backTo(screens.worldSelect);
          sc.changeScreen(screens.worldUnlock);
          dialogFactory.createShortInfo(
            "Time over"
          );
        }
        else {
          sc.changeScreen(screens.levelFinished.value);
        }
      });

      // Forces a collection before switching to the play screen.
      GC.Collect();
      sc.changeScreen(levelInit);

      // World callbacks run after the play screen is active.
      foreach (var onLoadCallback in world.onLoadCallbacks) {
        onLoadCallback.run();
      }
    }
    
    /// <summary>
    /// Read from the currently selected world each time a level loads.
    /// </summary>
    BaseCar carPhysics => selectedWorld.value.binding.carPhysics;
  }
}

/*
 * Builds the game's menu screens the way the running game assembles them, from scene and asset
 * prefabs, and drives them with engine frames, simulated clicks and rewarded-ad callbacks. Covered
 * areas are navigation, the car pickers with timed unlocks, the level finish box, the world
 * unlocker, pony customisation, level select with fuel, the lottery, buying coins, more games and
 * daily rewards. Each instance shares one analytics recorder, one event stream whose events are
 * copied into screenEvents, one canvas for dialogs, one TLPIAB store and one car unlock
 * controller. The world and screens helpers give every test the same wiring, and assertions read
 * UI texts, active flags, analytics events, player prefs and emitted screen events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Cars;
using Assets.Code.Configuration;
using Assets.Code.Currency;
using Assets.Code.Daily;
using Assets.Code.GameType;
using Assets.Code.Init;
using Assets.Code.Init.LocalNotification;
using Assets.Code.Models;
using Assets.Code.Pony;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.LevelFinish;
using Assets.Code.Screens.Lottery;
using Assets.Code.Screens.MoreGames;
using Assets.Code.Screens.ScreenElements;
using Assets.Code.Sounds;
using Assets.Code.UI;
using Assets.Code.Utils;
using Code.Screens.Forwarded;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.tlpiab;
using DG.Tweening;
using game_general.Utils.Behaviours;
using KidozSDK;
using PlatformStore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ScreensTests;

/// <summary>The menu screens around the levels, made as ScreensBinding and the world's prefabs make them.</summary>
public class MenuScreensTests : EngineTest {
  /// <summary>
  /// Records every analytics event sent by models and screens; assertions filter analytics.events
  /// by event type to check screen views, unlocks, claims and promo clicks.
  /// </summary>
  readonly ServicesTests.Recorded analytics = new ServicesTests.Recorded();
  /// <summary>
  /// Receives every screen event from eventStream, in emission order, so assertions can compare the
  /// exact sequence a screen produced, such as next, restart, home.
  /// </summary>
  readonly List<ScreenEvent> screenEvents = new List<ScreenEvent>();
  readonly Subject<ScreenEvent> eventStream = new Subject<ScreenEvent>();
  /// <summary>
  /// Parent for dialogs: dialogFactory(canvas) builds them under it and openDialog searches its
  /// children for the one with an active overlay.
  /// </summary>
  readonly RectTransform canvas;
  /// <summary>
  /// One store instance with Android init data and no sweet pricing, shared by every world model,
  /// every car skin model and the settings screen.
  /// </summary>
  readonly TLPIAB iab = new TLPIAB(F.some(new TLPIAB.InitData(new TLPIAB.AndroidInitData("key"))), F.none<SweetPricingInitialized>());
  /// <summary>
  /// Also handed to the screens as their car unlock controller, so the car select assertions can
  /// read unlockedCarTimes after a tap unlock.
  /// </summary>
  readonly CarUnlocksController carUnlocks;

  /// <summary>
  /// The subscription is made before any screen exists, so every event any screen later emits lands
  /// in screenEvents.
  /// </summary>
  public MenuScreensTests() {
    eventStream.subscribe(screenEvents.Add);
    EngineLoop.frame();
    canvas = new GameObject("canvas", typeof(RectTransform)).GetComponent<RectTransform>();
    // The audio player is set up from the AudioBinding asset before any screen is built.
    AudioPlayer.init(new AudioPlayer(Prefabs.asset<AudioBinding>()));
    // Uses the unlocking model from the shared fkrs car select config and a fresh
    // LocalNotifications, so scheduled unlock notifications appear in
    // UTNotifications.Manager.Instance.notifications.
    carUnlocks = new CarUnlocksController(fkrs.carSelectCfg.newCarUnlockingModel, () => true, new LocalNotifications(), analytics);
  }

  /// <summary>
  /// Default fkrs config with both optional overrides left empty; static, so every instance shares
  /// it.
  /// </summary>
  static readonly FKRsGameConfig fkrs = DefaultGameConfigs.fkrs(F.none<float>(), F.none<ImmutableArray<uint>>());

  /// <summary>
  /// Restores the platform and clears Store.prices, so a price one test sets, such as "$1.99" for
  /// Desert, cannot show up in the next test before the base teardown runs.
  /// </summary>
  public override void Dispose() {
    Application.platform = RuntimePlatform.LinuxPlayer;
    Store.prices.Clear();
    base.Dispose();
  }

  /// <summary>
  /// Loads a car binding of type T and gives it a permanent IAP priced 99 whose title and unique id
  /// are both the given id, plus the single Default car type; the advanced picker later checks
  /// picked cars by that id, e.g. "car0".
  /// </summary>
  static T car<T>(string id) where T : CarBinding {
    var c = Prefabs.scriptable<T>();
    set(c, "_iapData", new PermanentIAP(new IAPListing { title = id }, new Price(99), id, F.none<SweetPricingGroup>()));
    set(c, "_types", new[] { WorldCarType.Default });
    // The binding goes back with its private fields already set by reflection-style set calls, so
    // callers only add type-specific fields.
    return c;
  }

  /// <summary>A world as its asset holds it, loaded as the models part loads it: its first car unlocked, the others locked.</summary>
  WorldModel world(string prefix, int levels, int cars, ScreenBehaviour levelSelect = null, ScreenBehaviour carSelect = null) =>
    world(prefix, levels, Enumerable.Range(0, cars).Select(i => car<CarBinding>(prefix + "-car" + i)).ToArray(), levelSelect, carSelect);

  /// <summary>
  /// Fills a world binding's private fields and screen prefabs, then wraps it in a WorldModel with
  /// no extra skins and one CarsSkinModel per car binding, in the same order as carBindings.
  /// </summary>
  WorldModel world(
    string prefix, int levels, CarBinding[] carBindings, ScreenBehaviour levelSelect = null, ScreenBehaviour carSelect = null,
    bool advanced = false
  ) {
    var binding = Prefabs.asset<WorldBinding>(prefix);
    // Only the advanced level select needs this flag; the other callers leave it false.
    binding.advancedMode = advanced;
    set(binding, "_prefix", prefix);
    set(binding, "_numberOfLevels", levels);
    binding.carSpriteTypes = new[] { WorldCarType.Default };
    binding.iapData = new PermanentIAP(new IAPListing { title = prefix }, new Price(199), prefix, F.none<SweetPricingGroup>());
    set(binding, "_cars", carBindings);
    // Without a given prefab the level select is a grid with 12 levels per page, so the
    // three-level worlds fit on one page.
    binding.levelSelectScreenPrefab = (LevelSelectScreen) levelSelect ?? levelSelect<LevelSelectScreen, LevelButton>(12);
    // The advanced picker passes its own CarSelectScreenAdvanced here; otherwise the plain paged
    // CarSelectScreen asset is used.
    binding.carSelectScreenPrefab = (CarSelectScreenBase) carSelect ?? Prefabs.asset<CarSelectScreen>();
    binding.finishScreenPrefab = Prefabs.asset<LevelFinishedScreenWithCoins>();
    return new WorldModel(
      iab, binding, ImmutableArray<CarsSkinModel>.Empty,
      carBindings.Select(c => CarsSkinModel.a(iab, c)).ToImmutableArray(), analytics
    );
  }

  /// <summary>The screens as the screens part makes them from the scene's ScreensBinding.</summary>
  ScreensBinding.Init screens(IRxVal<WorldModel> selected, ImmutableArray<WorldModel> worlds, IEnumerable<IScreen> more = null,
    Future<LORVARELAds> ads = null, Option<GameCoinsModel> coins = default(Option<GameCoinsModel>), Act<IScreen> onEveryScreen = null
  ) {
    // Builds ScreensBinding.Init from the scene binding with factories for start, settings and
    // parental gate; ads default to a never-fulfilled future, so ad-driven buttons stay off unless
    // an ads future is passed in.
    var binding = Prefabs.scene<ScreensBinding>();
    // The same factory goes to the parental gate and to the binding, so every dialog opens under
    // the shared canvas.
    var factory = dialogFactory(canvas);
    return new ScreensBinding.Init(
      binding, more ?? new IScreen[0],
      start => new StartScreen.Init(
        start, DelayedInitSubsystem.a(() => F.none<TLPXPromoStatefulConfig>(), F.some, "xpromo", Log.defaultLogger, analytics),
        F.none<LogoUIBinding>(), null, analytics, eventStream, F.none<GreedyGamePromotion.Init>()
      ),
      settings => new SettingsScreen.Init(settings, iab, analytics, eventStream),
      gate => new ParentalGateScreen.Init(gate, analytics, factory, eventStream),
      worlds, selected, analytics, fkrs, DefaultGameConfigs.common,
      ads ?? Future<LORVARELAds>.unfulfilled, onEveryScreen ?? (_ => { }), eventStream, Prefabs.asset<PausePanelBinding>(),
      coins, F.none<SoundInfo>(), new GameObject("camera").AddComponent<Camera>(),
      RxRef.a(new ScreenPosition(Vector2.zero)), new DataCollectionAllowed(true), factory, F.some(carUnlocks),
      F.none<GreedyGamePromotion.Init>()
    );
  }

  /// <summary>
  /// Checks screen activation, history with backTo, backToTag and back presses, world buttons, car
  /// select replacement and the world unlock screen's price and rewarded ad.
  /// </summary>
  [Fact]
  public void navigationStartsOnLoadingKeepsHistoryGoesBackToAScreenOrATagAndReportsEachScreenPastWorldSelectToWorldUnlock() {
    // Keyed by the world prefix; the world unlock screen later shows this exact string as its
    // one-item price.
    Store.prices["Desert"] = "$1.99";
    var forest = world("Forest", 3, 2);
    var desert = world("Desert", 3, 2);
    // Forest is opened for a time while Desert stays locked, which gives the world buttons a play
    // icon on the first and a lock on the second.
    forest.unlockTemporary();
    var selected = RxRef.a(forest);
    var buyBox = new BuyBoxScreen.Init(Prefabs.scene<BuyBoxScreen>(), 500, eventStream);
    var buyCoins = new BuyCoinsScreen.Init(Prefabs.scene<BuyCoinsScreen>(), null, eventStream, Future<Unit>.unfulfilled);
    // A successful ads future with a rewarded ad ready lets the world unlock screen's watch-ad
    // button work at the end.
    var s = screens(selected, ImmutableArray.Create(forest, desert), new IScreen[] { buyBox, buyCoins }, Future.successful(adsWithRewarded()));
    // Every screen starts inactive; only the controller activates them.
    Assert.All(s.allScreens, screen => Assert.False(screen.gameObject.activeSelf));
    var sc = new ScreenController(s, analytics, eventStream);
    // Creating the controller is enough to show the loading screen.
    Assert.True(s.loading.gameObject.activeSelf);
    sc.changeScreen(s.start);
    sc.changeScreen(s.worldSelect);
    Assert.False(s.loading.gameObject.activeSelf || s.start.gameObject.activeSelf);

    var buttons = s.worldSelect.gameObject.GetComponentsInChildren<WorldButton>();
    // Labels are the world numbers, lock images show only on the locked Desert, play images only
    // on the open Forest.
    Assert.Equal(new[] { "1", "2" }, buttons.Select(b => get<Text>(b, "label").text));
    Assert.Equal(new[] { false, true }, buttons.Select(b => get<Image>(b, "lockImage").gameObject.activeSelf));
    Assert.Equal(new[] { true, false }, buttons.Select(b => get<Image>(b, "playImage").gameObject.activeSelf));
    var clicked = new List<WorldModel>();
    s.worldSelect.worldClick.subscribe(clicked.Add);
    // Even the locked world's button emits its model, so unlocking is left to whoever handles the
    // click.
    click(buttons[1]);
    Assert.Same(desert, clicked.Single());
    Assert.Contains(s.worldSelect, s.buyWholeGameScreens);

    // Kept to check later that switching the selected world replaces this car select and destroys
    // the old one.
    var carSelect = s.carSelect.value;
    sc.changeScreen(carSelect);
    sc.changeScreen(buyBox);
    sc.changeScreen(buyCoins);
    // Walks back through history until the top screen has no CLOSED_FAMILY tag; buy coins and buy
    // box are passed over, and each screen reached back along the way is reported as a view,
    // ending on car select.
    sc.backToTag(tags => !tags.Contains(ScreenTag.CLOSED_FAMILY));
    Assert.Same(carSelect, sc.active.value);
    var left = 0;
    // Wraps buy coins with a callback counting how often it is left: backTo on the active screen
    // itself does not leave it, so the count stays 0, while a user back press leaves it and the
    // count becomes 1.
    sc.changeScreen(new BuyCoinsScreen.InitEphemeral(buyCoins, () => left++));
    sc.backTo(sc.active.value);
    Assert.Equal(0, left);
    sc.userClickedBack();
    Assert.Equal(1, left);
    Assert.Same(carSelect, sc.active.value);
    Assert.True(carSelect.gameObject.activeSelf);

    // Changing the selected world produces a new car select value.
    selected.value = desert;
    Assert.NotSame(carSelect, s.carSelect.value);
    sc.backTo(s.worldSelect);
    // An Escape press handled on the next frame acts as a back press, taking world select back to
    // start.
    Input.press(KeyCode.Escape);
    EngineLoop.frame();
    Assert.Same(s.start, sc.active.value);
    // Back on the start screen keeps start active and reports no new view.
    sc.userClickedBack();
    Assert.Same(s.start, sc.active.value);
    // The old car select's game object compares false, as a destroyed Unity object does.
    Assert.False(carSelect.gameObject);
    // Trace of views: Loading, Start, World Select, Car Select, Buy Box, Buy Coins; backToTag
    // reports Buy Box then Car Select; the ephemeral screen reports Buy Coins; its back press Car
    // Select; backTo World Select; Escape Start.
    Assert.Equal(new[] {
      "Loading", "Start", "World Select", "Car Select", "Buy Box", "Buy Coins", "Buy Box", "Car Select", "Buy Coins",
      "Car Select", "World Select", "Start"
    }, analytics.events.OfType<AE_ScreenView>().Select(e => e.screenName));

    sc.changeScreen(s.worldUnlock);
    // The buy button only shows once the price has arrived, so frames run until it is active.
    ServicesTests.runUntil(() => s.worldUnlock.buyOneItem.gameObject.activeSelf);
    Assert.Equal("$1.99", get<Text>(s.worldUnlock.gameObject.GetComponent<ScreenBehaviour>(), "oneItemPrice").text);
    var watched = 0;
    s.worldUnlock.watchedIncentivized.subscribe(_ => watched++);
    // The ad counts as watched only after the rewarded-done callback, raising watchedIncentivized
    // once.
    click(s.worldUnlock.watchAd);
    Kidoz.onRewardedDone("");
    Assert.Equal(1, watched);
  }

  /// <summary>The ads service with a rewarded ad ready from its first network.</summary>
  LORVARELAds adsWithRewarded() {
    // Starts the ads service, then on every loop marks a rewarded ad ready until
    // rewardedAdAvailable turns true.
    var ads = ServicesTests.startAds(analytics);
    ServicesTests.runUntil(() => { Kidoz.rewardedReady(""); return ads.rewardedAdAvailable.value; });
    return ads;
  }

  /// <summary>
  /// Checks car select paging, the timed unlock of the next car by tap, coins or rewarded ad, its
  /// notification, and picking a car on another page.
  /// </summary>
  [Fact]
  public void carSelectPagesTheUnlockedCarsAndUnlocksTheNextCarWhenItsTimerRunsOutByTapOrRewardedAd() {
    // Seven cars: car 0 starts unlocked and Skip(1).Take(4) opens cars 1 to 4, so five are
    // unlocked and two locked.
    var forest = world("Forest", 3, 7);
    foreach (var c in forest.carsSkinModels.Skip(1).Take(4)) c.unlockTemporary();
    var ads = adsWithRewarded();
    var cs = (CarSelectScreen.Init) screens(RxRef.a(forest), ImmutableArray.Create(forest), ads: Future.successful(ads)).carSelect.value;
    var backing = (CarSelectScreen) cs.gameObject.GetComponent<CarSelectScreenBase>();
    var carousel = get<Carousel>(backing, "carousel");
    var pagination = get<BlockBar>(backing, "pagination");
    var picked = new List<CarsSkinModel>();
    cs.carClick.subscribe(picked.Add);
    cs.onBecomeActive();
    EngineLoop.frame();

    var unlock = cs.carUnlocksData.carUnlockBinding;
    Text text(string field) => get<Text>(unlock.backing, field);
    // Five cars plus the unlock element give three carousel pages and three pagination blocks.
    Assert.Equal(3, carousel.elements.Count);
    Assert.Equal(3u, pagination.maxActions);
    Assert.Equal("READY!", text("newCarInTextField").text);
    Assert.True(unlock.fingerAnim.gameObject.activeSelf);
    // The carousel starts on its last page, index 2, where the timer shows READY! and the finger
    // hint.
    Assert.Equal(2, carousel.page.value);
    // Gives the unlock sound a one-second clip; four seconds of frames then let the tap unlock
    // finish.
    get<SoundInfo>(unlock.backing, "onCarUnlock").clips = new[] { clip(1) };
    click(get<UIClickForwarder>(unlock.backing, "_tapToUnlock"));
    EngineLoop.runFor(4);
    // One tap unlock is counted and six of the seven cars are now open.
    Assert.Equal(1, carUnlocks.unlockedCarTimes.value);
    Assert.Equal(6, forest.carsSkinModels.Count(c => c.isUnlocked.value));
    var carButtons = carousel.elements.Take(2).SelectMany(g => g.GetComponentsInChildren<CarButton>()).ToArray();
    // With six open cars the first two pages hold 4 and 2 buttons, so index 4 of carButtons is the
    // first button on page 1.
    Assert.Equal(new[] { 4, 2 }, carousel.elements.Take(2).Select(g => g.GetComponentsInChildren<CarButton>().Length));
    // The next unlock is scheduled as one notification firing between 21599 and 25200 seconds,
    // i.e. about six hours ahead.
    var scheduled = UTNotifications.Manager.Instance.notifications.Single();
    Assert.Equal("A new car is ready!", scheduled.notification.title);
    Assert.InRange(scheduled.triggerInSeconds, 6 * 3600 - 1, 7 * 3600);

    // The timer restarts: cooldown text "5 h 59 min", coin price 1500 and the tap-to-unlock button
    // hidden.
    Assert.Equal(new[] { "NEW CAR IN:", "5 h 59 min", "1500" }, new[] { "newCarInTextField", "carCooldownText", "coinUnlockText" }.Select(f => text(f).text));
    Assert.False(get<UIClickForwarder>(unlock.backing, "_tapToUnlock").gameObject.activeSelf);
    var coinsAsked = 0;
    cs.carUnlocksData.unlockCarWithCoins.subscribe(_ => coinsAsked++);
    click(unlock.buyWithCoins);
    // Clicking buy with coins only raises the request once; the price stays 1500 and nothing is
    // unlocked here.
    Assert.Equal(F.t(1, 1500), F.t(coinsAsked, cs.carUnlocksData.controller.currentPrice));
    // A completed rewarded ad ends the cooldown: READY! again, the notification removed and one
    // successful AE_CarUnlockedByUser recorded.
    click(unlock.watchVideo);
    Kidoz.onRewardedDone("");
    EngineLoop.frame();
    Assert.Equal("READY!", text("newCarInTextField").text);
    Assert.Empty(UTNotifications.Manager.Instance.notifications);
    Assert.True(analytics.events.OfType<AE_CarUnlockedByUser>().Single().successful);

    // From page 0 the next button moves to page 1, where pagination reports 2 active blocks.
    carousel.setPage(0, animated: false);
    click(get<UIClickForwarder>(backing, "nextButton"));
    Assert.Equal(F.t(1, 2L), F.t(carousel.page.value, pagination.activeActions));
    var secondPage = carButtons[4];
    click(get<UIClickForwarder>(backing, "prevButton"));
    // Clicking a car on another page first only scrolls to that page; the second click picks it,
    // and its unique id is stored as the Forest world's last car.
    click(secondPage);
    Assert.Equal(1, carousel.page.value);
    click(secondPage);
    Assert.Equal(PlayerPrefs.GetString("lastCarSku|Forest"), picked.Single().iapData.uniqueId);
  }

  /// <summary>
  /// Race result with the won flag and a time defaulting to 42; the other fields stay fixed, so the
  /// finish screen's texts depend only on these two.
  /// </summary>
  static LevelCompletedData race(bool won, float time = 42) =>
    new LevelCompletedData(won, 0, 0, time, 60, F.none<LevelCompletedAdvancedData>(), 1000, 30, F.none<FinishPlace>(), F.none<float>(), false);

  /// <summary>
  /// Checks the lost and won finish screens, the winnings box flow with coin doubling by rewarded
  /// ad, the requests for rate us and interstitial, the buttons' events and the car prize.
  /// </summary>
  [Fact]
  public void levelFinishedCountsTheTimeOpensTheWinningsBoxAndAsksForTheInterstitialAndRateUsAfterTheFirstRace() {
    var forest = world("Forest", 3, 2);
    var ads = adsWithRewarded();
    var coins = new GameCoinsModel(ads.rewardedAdAvailable);
    var finished = (LevelFinishedScreenWithCoins.Init) screens(
      RxRef.a(forest), ImmutableArray.Create(forest), ads: Future.successful(ads), coins: F.some(coins)
    ).levelFinished.value;
    var backing = (LevelFinishedScreenWithCoins) finished.gameObject.GetComponent<LevelFinishedScreenBase>();
    var box = get<WinningsBox>(backing, "winningsBox");
    // One coin to spawn, one spawn point and a two-point tween path let the clickable coin
    // animation run with a single coin.
    box.coinsToSpawn = 1;
    set(box.coinsToClick, "spawnPoints", new List<Vector3> { Vector3.zero });
    get<DOTweenPath>(box.coinsToClick, "path").wps.AddRange(new[] { Vector3.zero, Vector3.one });
    var asked = new List<string>();
    finished.showInterstitial.subscribe(_ => asked.Add("interstitial"));
    finished.showRateUs.subscribe(_ => asked.Add("rate us"));
    GameObject buttons = get<GameObject>(backing, "buttons"), next = get<UIClickForwarder>(backing, "next").gameObject,
      stars = get<GameObject>(backing, "starsGO");

    // A lost first race: time "42", level "01" for LevelId(0), next hidden, failed text shown, no
    // stars and no interstitial or rate-us request.
    finished.prepareForShowing(new LevelId(0), race(won: false), F.none<AdvancedLevelResult>(), firstPlayExperience: true);
    finished.onBecomeActive();
    ServicesTests.runUntil(() => buttons.activeSelf);
    Assert.Equal(F.t("42", "01", false), F.t(get<Text>(backing, "timeText").text, get<Text>(backing, "levelNumber").text, next.activeSelf));
    Assert.True(get<Text>(backing, "failedText").gameObject.activeSelf);
    Assert.False(stars.activeSelf);
    Assert.Empty(asked);

    // All cars are opened before the win; the third pass relocks one so the box offers it as a
    // prize.
    foreach (var c in forest.carsSkinModels) c.unlockTemporary();
    finished.prepareForShowing(new LevelId(1), race(won: true), F.none<AdvancedLevelResult>(), false);
    // Coins are credited while preparing the screen, between 85 and 110 for this win.
    var won = coins.coins;
    Assert.InRange(won, 85, 110);
    finished.onBecomeActive();
    // Box flow: closed box shown, box clicked, a coin to click appears, clicking it opens the free
    // coins popup showing the amount won.
    ServicesTests.runUntil(() => box.boxClosed.activeInHierarchy);
    click(get<UIClickForwarder>(backing, "box"));
    ServicesTests.runUntil(() => box.coinsToClick.next.gameObject.activeInHierarchy);
    click(get<Transform>(box.coinsToClick, "coinLayer").GetComponentInChildren<CoinToClick>());
    ServicesTests.runUntil(() => box.freeCoinsPopup.gameObject.activeInHierarchy);
    Assert.Equal(won.ToString(), get<Text>(backing, "coinAmount").text);
    // Watching the rewarded ad doubles the win, e.g. 100 becomes 200 in both the wallet and the
    // coin text.
    click(box.freeCoinsPopup.watchAd);
    Kidoz.onRewardedDone("");
    ServicesTests.runUntil(() => buttons.activeSelf);
    Assert.Equal(F.t(2 * won, (2 * won).ToString()), F.t(coins.coins, get<Text>(backing, "coinAmount").text));
    var shaken = get<WatchIncentivizedAdButton>(backing, "watchIncentivizedAdButton").transform;
    // Over 90 frames the watch-ad button's z rotation stays within 1 degree of zero, so it is
    // never shaken after the ad.
    Assert.DoesNotContain(Enumerable.Range(0, 90).Select(_ => { EngineLoop.frame(); return shaken.eulerAngles.z; }), z => z > 1 && z < 359);
    // Rate us is requested before the interstitial, each once.
    Assert.Equal(new[] { "rate us", "interstitial" }, asked);
    Assert.True(next.activeSelf && stars.activeSelf);
    // Next, restart and home emit exactly their three events in click order, with nothing emitted
    // earlier.
    foreach (var button in new[] { "next", "restart", "home" }) click(get<UIClickForwarder>(backing, button));
    Assert.Equal(new ScreenEvent[] {
      ScreenEventNextLevelClicked.instance, ScreenEventRestartClicked.instance, ScreenEventHomeClicked.instance
    }, screenEvents);

    // Car 1 is relocked directly through its backing value so the next win offers it.
    var prize = forest.carsSkinModels[1];
    prize._isUnlocked.value = false;
    race(won: true);
    finished.prepareForShowing(new LevelId(1), race(won: true), F.none<AdvancedLevelResult>(), false);
    finished.onBecomeActive();
    EngineLoop.runFor(30);
    // After 30 seconds frames keep marking an ad ready until the car button's watch-ad shows; play
    // stays hidden until the ad is watched.
    ServicesTests.runUntil(() => { Kidoz.rewardedReady(""); return box.carButton.watchAd.gameObject.activeInHierarchy; });
    Assert.False(box.carButton.play.gameObject.activeSelf);
    click(box.carButton.watchAd);
    Kidoz.onRewardedDone("");
    var picked = new List<CarsSkinModel>();
    finished.selectNewCar.subscribe(picked.Add);
    // Play then emits the prize car, which is now saved as permanently unlocked in player prefs.
    click(box.carButton.play);
    Assert.Same(prize, picked.Single());
    Assert.Equal(1, PlayerPrefs.GetInt("car-permanent|Forest-car1"));
  }

  /// <summary>
  /// Checks that the world unlocker opens one locked world at a time, a week apart, and schedules
  /// its notification.
  /// </summary>
  [Fact]
  public void theWorldUnlockerOpensTheNextLockedWorldForAWeekInTurn() {
    var worlds = ImmutableArray.Create(world("Forest", 1, 1), world("Desert", 1, 1), world("Ice", 1, 1));
    // Forest is open for good; open() counts a world if it is unlocked or unlocked for a time.
    worlds[0].unlockPermanently();
    Func<bool[]> open = () => worlds.Select(w => w.isUnlocked || w.isUnlockedTimed).ToArray();
    // Calling twice opens only Desert, since the next unlock is then a week away.
    WorldUnlocker.unlockWorldIfNeeded(worlds);
    WorldUnlocker.unlockWorldIfNeeded(worlds);
    Assert.Equal(new[] { true, true, false }, open());
    // The next notification names Ice at about seven days from now, within the last minute.
    var next = WorldUnlocker.needNotification(worlds).get;
    Assert.Same(worlds[2], next._2);
    Assert.InRange(next._1, DateTime.Now.AddDays(7).AddMinutes(-1), DateTime.Now.AddDays(7));
    // The stored next unlock moves to 14:00 seven days ahead; the scheduled notification must fire
    // between that time and one day later.
    var unlockAt = DateTime.Today.AddDays(7).AddHours(14);
    PrefVal.player.dateTime("world-unlocker-next-unlock-at", DateTime.MinValue).value = unlockAt;
    LocalNotificationScheduler.scheduleUnlockWorldNotification(
      new LocalNotifications(), WorldUnlocker.needNotification(worlds).get._1, next._2.binding.notificationTexts, Log.defaultLogger, analytics
    );
    var notifiedAt = DateTime.Now.AddSeconds(UTNotifications.Manager.Instance.notifications.Last().triggerInSeconds);
    Assert.InRange(notifiedAt, unlockAt, unlockAt.AddDays(1));

    // Setting the next unlock to now lets the following call open Ice, after which the next
    // notification names Desert.
    PrefVal.player.dateTime("world-unlocker-next-unlock-at", DateTime.MinValue).value = DateTime.Now;
    WorldUnlocker.unlockWorldIfNeeded(worlds);
    Assert.Equal(new[] { true, true, true }, open());
    Assert.Same(worlds[1], WorldUnlocker.needNotification(worlds).get._2);
  }

  /// <summary>
  /// Checks the pony item grid by tab and page, equipping, unlocking by rewarded ad, random skins,
  /// prefs and the buy-all state.
  /// </summary>
  [Fact]
  public void ponyCustomizeShowsTheTabsItemsInColoursByPageEquipsRandomisesUnlocksByRewardedAdAndSavesTheSkin() {
    var ads = adsWithRewarded();
    var backing = Prefabs.scene<PonyCustomizeScreen>();
    backing.ponyAnimation = CarsTests.skeleton(backing, "akis_1", "akis_2", "plaukai_1", "uodega_1", "galva_1", "kunas", "lipdukas_1");
    // Two colour tabs make every item appear in two colours, indices 0 and 1.
    backing.colorTabData.AddRange(new[] { new PonyCustomizeScreen.ColorTabData(), new PonyCustomizeScreen.ColorTabData() });
    PonyCustomizeScreen.TabData tab(params string[] items) => new PonyCustomizeScreen.TabData {
      items = items.Select(n => new PonyCustomizeScreen.ItemData { name = n, additionalNames = new string[0] }).ToList()
    };
    // Tab 0 has four eye items, so eight item-colour pairs over pages of six buttons; tab 1 has
    // one item.
    backing.tabsData = new List<PonyCustomizeScreen.TabData> { tab("akis_1", "akis_2", "akis_3", "akis_4"), tab("lipdukas_1") };
    var unlockedAll = RxRef.a(false);
    var pony = new PonyCustomizeScreen.Init(backing, unlockedAll, Future.successful(ads), iab, analytics);
    var tabs = backing.tabBar.GetComponentsInChildren<PonyTabButton>();
    var buttons = backing.itemsPanel.GetComponentsInChildren<PonyItemButton>();
    // Encodes a button as name:colour, then * when equipped, F when free by ad or P when premium,
    // and "-" for an empty button.
    string shown(PonyItemButton b) => b.item == null ? "-" :
      $"{b.item.item.name}:{b.item.colorData.index}{(b.equippedImage.activeSelf ? "*" : "")}{(b.getFreeImage.activeSelf ? "F" : b.getPremiumImage.activeSelf ? "P" : "")}";
    Assert.True(pony.buyAll.gameObject.activeSelf);
    // Before activation akis_1:1 is equipped and locked items show P; activating with an ad ready
    // turns akis_2:1 into F.
    Assert.Equal(new[] { "akis_1:0", "akis_1:1*", "akis_2:0", "akis_2:1P", "akis_3:0P", "akis_3:1P" }, buttons.Select(shown));
    pony.onBecomeActive();
    Assert.Equal("akis_2:1F", shown(buttons[3]));

    // akis_2:0 is equipped; akis_2:1 is then unlocked by the rewarded ad, losing its marker while
    // akis_2:0 stays equipped.
    click(buttons[2]);
    click(buttons[3]);
    Kidoz.onRewardedDone("");
    Assert.Equal(new[] { "akis_1:0", "akis_1:1", "akis_2:0*", "akis_2:1", "akis_3:0P", "akis_3:1P" }, buttons.Select(shown));
    // The second page holds akis_4 in two colours and four empty buttons, and next hides on the
    // last page.
    click(backing.nextButton);
    Assert.Equal(new[] { "akis_4:0", "akis_4:1", "-", "-", "-", "-" }, buttons.Select(shown));
    Assert.False(backing.nextButton.gameObject.activeSelf);

    // On tab 1 the tab sprites swap: tab 0 inactive, tab 1 active.
    click(tabs[1]);
    Assert.Equal(new[] { "lipdukas_1:0", "lipdukas_1:1" }, buttons.Take(2).Select(shown));
    Assert.Equal(new[] { backing.tabButtonPrefab.inactive, backing.tabButtonPrefab.active }, tabs.Select(t => t.back.sprite));
    // Equipping lipdukas_1:1 saves the skin, which holds both chosen items.
    click(buttons[1]);
    var saved = PlayerPrefs.GetString("pony-skin");
    Assert.Contains("akis_2:0", saved);
    Assert.Contains("lipdukas_1:1", saved);
    // After a random skin, a fresh PonySkin read from prefs has exactly one eye item and the same
    // keys as the static skin.
    click(backing.random);
    var skin = new PonySkin(backing.colorTabData);
    skin.readPrefs();
    Assert.Single(skin.activeItems.Keys, k => k.StartsWith("akis_"));
    Assert.Equal(skin.activeItems.Keys.OrderBy(k => k), PonyCustomizeScreen.ponySkin.activeItems.Keys.OrderBy(k => k));
    click(tabs[0]);
    // Unlocking everything hides buy-all and every free or premium marker.
    unlockedAll.value = true;
    Assert.False(pony.buyAll.gameObject.activeSelf);
    Assert.DoesNotContain(buttons, b => b.getFreeImage.activeSelf || b.getPremiumImage.activeSelf);
  }

  /// <summary>
  /// Checks the advanced car picker's buttons, stat sliders, star lock and which clicks pick a car.
  /// </summary>
  [Fact]
  public void theAdvancedCarPickerShowsEachCarsStatsAndLocksTheCarsNeedingMoreStars() {
    // Cars needing 0, 2 and 5 stars, with acceleration 50, 70, 100 and max speed 100, 98, 95.
    var cars = new[] { 0, 2, 5 }.Select(stars => {
      var c = car<AdvancedCarBinding>("car" + stars);
      set(c, "_unlockStars", stars);
      set(c, "_stats", new CarAdvancedStats { acceleration = 50 + 10 * stars, maxSpeed = 100 - stars });
      return (CarBinding) c;
    }).ToArray();
    // Two completed stars for Moto, shown later as "2/5" on the five-star car.
    PlayerPrefs.SetInt("completed|Moto", 2);
    var prefab = Prefabs.asset<CarSelectScreenAdvanced>();
    get<CarSpritesDisplay>(prefab, "button").gameObject.AddComponent<Image>();
    var moto = world("Moto", 3, cars, carSelect: prefab);
    var picker = screens(RxRef.a(moto), ImmutableArray.Create(moto)).carSelect.value;
    var backing = (CarSelectScreenAdvanced) picker.gameObject.GetComponent<CarSelectScreenBase>();
    var picked = new List<CarsSkinModel>();
    picker.carClick.subscribe(picked.Add);
    picker.onBecomeActive();
    Assert.Equal(3, get<Carousel>(backing, "carousel").elements.Count);
    string state() => string.Join(" ", new[] { "prevButton", "nextButton", "playButton", "locked" }
      .Where(f => (get<object>(backing, f) as GameObject ?? get<Component>(backing, f).gameObject).activeSelf));

    Assert.Equal("nextButton playButton", state());
    Assert.Equal(new[] { 0.1f, 1f }, new[] { "stat1", "stat2" }.Select(f => get<Slider>(backing, f).value));
    // Play picks car0; next moves to car2, whose acceleration 70 lies 0.4 of the way from 50 to
    // 100, giving 0.1 + 0.9 × 0.4 = 0.46.
    click(get<GameObject>(backing, "playButton"));
    click(get<UIClickForwarder>(backing, "nextButton"));
    Assert.Equal("prevButton nextButton playButton", state());
    Assert.Equal(0.1f + 0.9f * 0.4f, get<Slider>(backing, "stat1").value, 4);
    click(get<UIClickForwarder>(backing, "centerButton"));
    click(get<UIClickForwarder>(backing, "nextButton"));
    // On car5 only prev and the lock show; its center click picks nothing, so only car0 and car2
    // are picked.
    Assert.Equal("prevButton locked", state());
    Assert.Equal("2/5", get<Text>(backing, "requiredStars").text);
    click(get<UIClickForwarder>(backing, "centerButton"));
    Assert.Equal(new[] { "car0", "car2" }, picked.Select(c => c.iapData.uniqueId));
  }

  /// <summary>A level select prefab with its level panel: a grid of pages of level buttons.</summary>
  static S levelSelect<S, B>(int levelsPerPage) where S : LevelSelectScreen where B : LevelButton {
    // Parents the grid panel under the prefab and the button template under the panel, then links
    // the template, page size and panel by field.
    var prefab = Prefabs.asset<S>();
    var panel = Prefabs.asset<LevelSelectPanelGrid>();
    panel.transform.SetParent(prefab.transform, false);
    var button = Prefabs.asset<B>();
    button.transform.SetParent(panel.transform, false);
    set(panel, "button", button);
    set(panel, "levelsPerScreen", levelsPerPage);
    set(prefab, "levelSelectPanel", panel);
    return prefab;
  }

  /// <summary>
  /// Checks advanced level buttons and stars, the level info panel, the fuel bar and timer, and the
  /// refill panel.
  /// </summary>
  [Fact]
  public void advancedLevelSelectShowsTheLevelsInOrderWithTheirStarsAndOpensAPlayableLevelsPanelAndTheFuelRefillPanel() {
    // Two levels per page spread the three levels over two carousel pages.
    var prefab = levelSelect<LevelSelectScreenAdvanced, LevelButtonAdvanced>(2);
    // The fuel bar reuses the prefab's refill button; the timer's empty prefix makes its text
    // start with the minutes.
    var fuelBar = Prefabs.scene<WorldFuel>("fuel", prefab.transform, f => set(f, "refillButton", get<GameObject>(prefab, "refillButton")));
    Prefabs.scene<RefillTimer>("timer", fuelBar.transform, t => t.prefix = "");
    var moto = world("Moto", 3, new CarBinding[0], prefab, advanced: true);
    // Level 1 completed with advanced data, so its button shows "1" and 4 stars; level 2 is open
    // with 0 and level 3 locked.
    moto.levelCompleted(new LevelNumber(1), new LevelCompletedData(
      true, 0, 1, 0, 60, F.some(new LevelCompletedAdvancedData(0, 0, true)), 1000, 30, F.none<FinishPlace>(), F.none<float>(), false
    ));
    var fuel = new AdvancedGameModel(DefaultGameConfigs.advanced.advancedSettings, null);
    // Hands the fuel model to every advanced element, inactive ones included, on every screen
    // built.
    var select = (LevelSelectScreenAdvanced.Init) screens(RxRef.a(moto), ImmutableArray.Create(moto), onEveryScreen: screen => {
      foreach (var e in screen.gameObject.GetComponentsInChildren<IAdvancedScreenElement>(true)) e.initAdvanced(fuel);
    }).levelSelect.value;
    var backing = select.gameObject.GetComponent<LevelSelectScreenAdvanced>();
    var started = new List<LevelId>();
    select.levelStart.subscribe(started.Add);
    select.onBecomeActive();
    var buttons = select.levelSelectPanel.GetComponentsInChildren<LevelButtonAdvanced>().ToArray();
    string shown(LevelButtonAdvanced b) => get<Text>(b, "label").text + (get<Text>(b, "label").gameObject.activeSelf ? "" : " locked") +
      new[] { b.star1, b.star2, b.star3, b.specialStar }.Count(i => i.gameObject.activeSelf);
    Assert.Equal(new[] { "14", "20", "3 locked0" }, buttons.Select(shown));
    Assert.Equal(2, get<Carousel>(select.levelSelectPanel, "carousel").elements.Count);

    var info = get<LevelInfoPanelBinding>(backing, "levelInfoPanel");
    // A locked level opens no panel; level 2 shows achievement 1 unchecked, level 1 achievement 4
    // checked.
    click(buttons[2]);
    Assert.False(info.gameObject.activeSelf);
    click(buttons[1]);
    Assert.Equal(F.t("Level 2", false), F.t(info.levelName.text, info.achievement1.checkActive.activeSelf));
    click(buttons[0]);
    Assert.Equal(F.t("Level 1", true), F.t(info.levelName.text, info.achievement4.checkActive.activeSelf));
    // Play starts LevelId(0) and closes the panel.
    click(info.playButton);
    Assert.Equal(new[] { new LevelId(0) }, started);
    Assert.False(info.gameObject.activeSelf);

    var bar = get<BlockBar>(select.gameObject.GetComponentInChildren<WorldFuel>(), "bar");
    // Draws the fuel bar as # for blocks using the active sprite and _ otherwise.
    string drawn() => string.Concat(bar.GetComponentsInChildren<Image>().Select(b => b.sprite == get<Sprite>(bar, "activeSprite") ? "#" : "_"));
    Assert.Equal(F.t("#####", false), F.t(drawn(), get<GameObject>(backing, "refillButton").activeSelf));
    var refill = get<GasRefillPanelBinding>(backing, "gasRefillPanel");
    // Using one fuel leaves "####_" and a refill timer starting "4:5"; the refill panel then
    // offers buy and video but not free.
    fuel.useFuel();
    EngineLoop.runFor(1.5f);
    Assert.Equal("####_", drawn());
    Assert.StartsWith("4:5", select.gameObject.GetComponentInChildren<RefillTimer>().timer.text);
    click(get<GameObject>(backing, "refillButton"));
    Assert.Equal(new[] { false, true, true }, new[] { refill.freeRefill, refill.buyRefill, refill.watchVideo }.Select(b => b.gameObject.activeSelf));
    click(refill.watchVideo);
    click(refill.buyRefill);
    Assert.Equal(
      new[] { ScreenEventRefillClicked.Mode.WatchAd, ScreenEventRefillClicked.Mode.Buy },
      screenEvents.Cast<ScreenEventRefillClicked>().Select(e => e.mode)
    );
    // Back closes the refill panel and reports it handled; a full refill also closes a shown
    // panel.
    Assert.True(select.handleBack());
    Assert.False(refill.gameObject.activeSelf);
    select.showRefillPanel();
    fuel.fullRefill();
    Assert.False(refill.gameObject.activeSelf);
  }

  /// <summary>
  /// Single throws unless exactly one dialog under the canvas has its overlay active.
  /// </summary>
  static DialogBinding openDialog(RectTransform canvas) =>
    canvas.GetComponentsInChildren<DialogBinding>().Single(d => d.overlay.activeSelf);

  /// <summary>
  /// Checks buying a box, the lottery picks and car purchases, running out of coins, a free box,
  /// the not-enough-coins dialog and closing.
  /// </summary>
  [Fact]
  public void aBoughtBoxOpensTheLotteryWhereAPickedBoxWinsACarTheOthersOpenAndMoreCarsCostCoins() {
    var forest = world("Forest", 3, 5);
    // Starts with 1500 coins; three targets under the lottery hold the boxes.
    var coins = new GameCoinsModel(RxRef.a(false)) { coins = 1500 };
    var freeBoxes = new GameFreeBoxesModel();
    var coinsView = Prefabs.scene<GameCoinsView>().init(coins.rx, RxRef.a(true));
    var backing = Prefabs.scene<LotteryScreen>();
    var targets = Enumerable.Range(0, 3).Select(i => new GameObject("target" + i, typeof(RectTransform)).transform).ToArray();
    foreach (var t in targets) t.SetParent(backing.transform, false);
    set(backing, "targets", targets);
    var lottery = new LotteryScreen.Init(
      backing, coins, coinsView, fkrs.coins.lottery, freeBoxes, eventStream, RxRef.a(forest)
    );
    var buyBox = new BuyBoxScreen.Init(Prefabs.scene<BuyBoxScreen>(), fkrs.coins.lottery.boxPrice, eventStream);
    var box = get<BuySupriseBoxBinding>(buyBox.gameObject.GetComponent<BuyBoxScreen>(), "buySupriseBoxBinding");
    buyBox.showAnimated(canvas, isNextBoxFree: false);
    EngineLoop.runFor(1.1f);
    Assert.Equal(F.t("500", true), F.t(box.boxPriceText.text, buyBox.isActive));
    // The buy button only emits BuyBoxClicked, the first and only event so far.
    click(buyBox.buyBoxButton);
    Assert.Same(ScreenEventBuyBoxClicked.instance, screenEvents.Single());

    lottery.onBecomeActive();
    lottery.play();
    var boxes = targets.Select(t => t.GetComponentInChildren<LotteryBoxBinding>(true)).ToArray();
    // Picking a box costs 500 (1500 to 1000), reveals a car button on all three boxes and wins one
    // car, two open in all.
    click(boxes[1]);
    EngineLoop.runFor(4);
    Assert.Equal(1000, coins.coins);
    Assert.All(boxes, b => Assert.True(b.carButton.gameObject.activeSelf));
    Assert.Equal(2, forest.carsSkinModels.Count(c => c.isUnlocked.value));
    // The first extra car costs the remaining 1000 and opens a third; the second click cannot be
    // paid and emits NeedMoreCoins.
    click(boxes[0].carButton);
    click(boxes[2].carButton);
    Assert.Equal(F.t(0, 3), F.t(coins.coins, forest.carsSkinModels.Count(c => c.isUnlocked.value)));
    Assert.Same(ScreenEventNeedMoreCoins.instance, screenEvents.Last());
    Assert.True(lottery.handleBack());
    EngineLoop.runFor(2);
    // After back the last event is a back click whose predicate accepts an empty tag list.
    Assert.True(((ScreenEventBackClicked) screenEvents.Last()).suitableScreenToGoToPredicate(ImmutableList<ScreenTag>.Empty));

    // With one free box, two boxes show; picking one spends the free box, no coins, and opens a
    // fourth car.
    freeBoxes.boxes = 1;
    lottery.play();
    Assert.Equal(2, boxes.Count(b => b.gameObject.activeSelf));
    click(boxes[0]);
    Assert.Equal(F.t(0, 0, 4), F.t(freeBoxes.boxes, coins.coins, forest.carsSkinModels.Count(c => c.isUnlocked.value)));

    var answer = BuyBoxScreen.notEnoughCoinsDialog(dialogFactory(canvas));
    Assert.Equal("Not enough coins.\nDo you want to buy more?", get<Text>(openDialog(canvas), "text").text);
    // Clicking the parent of the "Yes" text answers the dialog with true.
    click(openDialog(canvas).GetComponentsInChildren<Text>().Single(t => t.text == "Yes").transform.parent);
    Assert.Equal(F.some(true), answer.value);
    // Closing the buy box hides it after its animation and emits the default back click.
    click(box.closeButton);
    EngineLoop.runFor(0.3f);
    Assert.False(buyBox.isActive);
    Assert.Same(ScreenEventBackClicked.default_, screenEvents.Last());
  }

  /// <summary>
  /// Checks closing, hiding no-ads objects once no ads is bought, and the coin transfer after a
  /// purchase.
  /// </summary>
  [Fact]
  public void theBuyCoinsScreenCountsBoughtCoinsIntoTheWalletAndClosesBack() {
    var backing = Prefabs.scene<BuyCoinsScreen>();
    var banner = new GameObject("no-ads banner");
    set(backing, "noAdsObjectsToDisable", new[] { banner });
    // Completing this future later is what hides the banner.
    var noAdsBought = Future<Unit>.async(out var noAds);
    var buyCoins = new BuyCoinsScreen.Init(backing, new Audio { clip = clip(0.1f) }, eventStream, noAdsBought);
    buyCoins.onBecomeActive();
    click(get<BuyCoinsDialogBinding>(backing, "buyCoinsDialog").closeButton);
    Assert.Same(ScreenEventBackClicked.default_, screenEvents.Single());
    noAds.complete(F.unit);
    Assert.False(banner.activeSelf);

    var transfer = get<CoinTransferWithShineBinding>(backing, "coinTransferWithShineBinding");
    // A second purchase while the first is showing returns an already completed result and the
    // screen stays inactive.
    var shown = buyCoins.coinsAcquired(300, new Vector3(100, 100));
    Assert.True(buyCoins.coinsAcquired(50, Vector3.zero).value.get.isCompleted);
    Assert.False(buyCoins.isActive);
    ServicesTests.runUntil(() => shown.isCompleted);
    // When shown completes the counter reads 250 to 300; once closed it resets to "0" at scale
    // one.
    Assert.InRange(int.Parse(transfer.amount.text), 250, 300);
    var closed = shown.value.get;
    EngineLoop.runFor(1);
    Assert.Contains(backing.GetComponentsInChildren<Transform>(), t => t.name == "prefab(Clone)");
    ServicesTests.runUntil(() => closed.isCompleted);
    Assert.Equal(F.t("0", Vector3.one), F.t(transfer.amount.text, transfer.transform.localScale));
    buyCoins.onBecomeActive();
    Assert.True(buyCoins.isActive);
  }

  [Fact]
  public void moreGamesListsTheGamesOpensOneWithItsImagesFromThePromoServerAndReportsTheInstallClick() {
    // Checks the finished-all-levels buttons and the more games grid, popup images from the local
    // server and the install link.
    using (var server = new ServicesTests.Server()) {
      // Builds a promo game with the given number of image pairs served by the local server.
      XPromoGridButtonSettings game(string name, int images) => new XPromoGridButtonSettings(
        Enumerable.Repeat(new PromoImageUrls(server.url + new Url("xpromo/seen.png"), server.url + new Url("xpromo/seen.png")), images)
          .ToImmutableArray(), new Url("xpromo/seen.png"), name + " is fun", name, "Go " + name, "com." + name, new Url("http://store/" + name + "?id=1")
      );
      var config = new TLPXPromoStatefulConfig(new TLPXPromoConfig(
        new TLPXPromoSharedConfig(server.url), ImmutableArray.Create(game("Trucks", 2), game("Boats", 0))
      ));
      var module = Prefabs.scriptable<TryMoreGamesLORVARELModule>();
      var prefab = Prefabs.asset<LORVARELMoreGamesScreen>();
      var popup = get<SelectedGamePopup>(prefab, "_selectedGamePopup");
      var extras = get<List<ImageFromWWW>>(popup, "extraImages");
      // Three extra image slots, so Trucks with two images leaves the third hidden.
      for (var i = 0; i < 3; i++) {
        extras.Add(Prefabs.asset<ImageFromWWW>("extra" + i));
        extras[i].transform.SetParent(popup.transform, false);
      }
      set(module, "moreGamesScreen", prefab);
      set(module, "finishedAllLevelsScreen", Prefabs.asset<FinishedAllLevelsScreen>());
      var init = new TryMoreGamesLORVARELModule.Init(
        module, analytics, DelayedInitSubsystem.a(() => F.some(config), F.some, "xpromo", Log.defaultLogger, analytics), eventStream,
        new GameObject("camera").AddComponent<Camera>(), RxRef.a(new ScreenPosition(Vector2.zero)), F.none<SoundInfo>()
      );
      // Close emits HomeClicked and more apps emits MoreGamesClicked from this screen.
      var finishedAll = init.finishedAllLevels;
      finishedAll.onBecomeActive();
      foreach (var button in new[] { "closeButton", "moreAppsButton" }) click(get<UIClickForwarder>(finishedAll.gameObject.GetComponent<ScreenBehaviour>(), button));
      Assert.Same(ScreenEventHomeClicked.instance, screenEvents[0]);
      Assert.Same(finishedAll, ((ScreenEventMoreGamesClicked) screenEvents[1]).fromScreen);

      // Ready because the delayed init returns the config.
      Assert.True(init.moreGamesScreen.isReady);
      var moreGames = init.moreGamesScreen.switchTo(finishedAll, Option<ScreenEventMoreGamesClicked.XPromoGameData>.None);
      moreGames.onBecomeActive();
      Assert.Equal("Finished All Levels", analytics.events.OfType<AE_XPromo_ListingOpened>().Single().openedFromScreenName);
      var places = get<Transform>(init.moreGamesScreen.backing, "grid").GetComponentsInChildren<GamePlaceBinding>();
      Assert.Equal(2, places.Length);
      Image image(Component c) => get<Image>(c, "image");
      // Waits until every grid place has loaded its sprite.
      ServicesTests.runUntil(() => places.All(p => image(get<ImageFromWWW>(p, "image")).sprite));

      click(places[0].click);
      var shown = get<SelectedGamePopup>(init.moreGamesScreen.backing, "_selectedGamePopup");
      extras = get<List<ImageFromWWW>>(shown, "extraImages");
      Assert.Equal(F.t("Trucks", "Go Trucks"), F.t(get<Text>(shown, "gameName").text, get<Text>(shown, "tagLine").text));
      Assert.Equal(new[] { true, true, false }, extras.Select(e => e.gameObject.activeSelf));
      var selected = image(get<ImageFromWWW>(shown, "selectedImageFromWww"));
      ServicesTests.runUntil(() => selected.sprite && extras.Take(2).All(e => image(e).sprite));
      click(get<UIClickForwarder>(shown, "downloadButton"));
      // Install opens the store link with a referrer built from the product name and campaign,
      // escaped and appended after &.
      Assert.Equal("http://store/Trucks?id=1&referrer=" + Uri.EscapeDataString("utm_source=" + GeneratedBuildInfo.productShortName + "&utm_campaign=xpromo_window"), Application.lastOpenedUrl);
      Assert.Equal(new[] { AE_XPromo_Game.Kind.Opened, AE_XPromo_Game.Kind.ClickedInstall }, analytics.events.OfType<AE_XPromo_Game>().Select(e => e.kind));
      // Back closes the popup and reports it handled.
      Assert.True(moreGames.handleBack());
      Assert.False(shown.gameObject.activeSelf);

      click(places[1].click);
      Assert.Equal("Boats", get<Text>(shown, "gameName").text);
      // Boats has no images, so every extra and the selected image stay hidden.
      Assert.DoesNotContain(extras.Append(get<ImageFromWWW>(shown, "selectedImageFromWww")), e => e.gameObject.activeSelf);
    }
  }

  /// <summary>
  /// Checks the daily reward streak, the day list, claiming on back and that a claim is once per
  /// day.
  /// </summary>
  [Fact]
  public void dailyRewardsKeepTheStreakOfDaysPlayedAndGiveTheDaysCoinsOnceADay() {
    Assert.True(new FKRsStateModel(RxRef.a(false), analytics).dailyRewardsModel.isDailyRewardAvailable);
    // Last play yesterday gives a streak of 1, so the list starts at Day 2.
    PrefVal.player.dateTime("last-play-day", DateTime.Now).value = DateTime.Now.AddDays(-1);
    var state = new FKRsStateModel(RxRef.a(false), analytics);
    Assert.Equal(1u, state.dailyRewardsModel.streakLength);
    var backing = Prefabs.scene<DailyRewards>();
    var day = get<DailyRewardBinding>(backing, "bindings");
    foreach (var tiers in new[] { day.coinRewardTiers, day.boxesRewardTiers }) tiers.Add(new GameObject("tier"));
    var coinsView = Prefabs.scene<GameCoinsView>().init(state.gameCoins.rx, RxRef.a(true));
    var daily = new DailyRewards.Init(
      backing, state, coinsView, new BuyBoxButton.Init(
        Prefabs.scene<BuyBoxButton>(), state.gameCoins.rx, 500, state.gameFreeBoxes.rxBoxes
      ), new Audio(), eventStream, F.none<SoundInfo>()
    );
    var start = new LoadingScreen.Init(Prefabs.scene<LoadingScreen>());
    daily.updateForChangeScreen(start).onBecomeActive();
    var days = get<Transform>(backing, "horizontalLine").GetComponentsInChildren<DailyRewardBinding>();
    Assert.Equal(new[] { "Day 2", "Day 3", "Day 4", "Day 5", "Day 6" }, days.Select(d => d.dayText.text));
    // Amounts grow 150, 225, 300, a box, 450; only the first day lacks the passive background.
    Assert.Equal(new[] { "+ 150", "+ 225", "+ 300", "Suprise Box!", "+ 450" }, days.Select(d => d.dayAmount.text));
    Assert.Equal(new[] { false, true, true, true, true }, days.Select(d => d.passiveBackground.activeSelf));
    Assert.True(daily.blockScreenEvents.value);

    // Back claims the day: 150 coins saved, AE_ClaimDailyReward for day 2, then a change back to
    // the given screen.
    Assert.True(daily.handleBack());
    Assert.Equal(150, state.gameCoins.savedCoins);
    Assert.Equal(2u, analytics.events.OfType<AE_ClaimDailyReward>().Single().day);
    ServicesTests.runUntil(() => screenEvents.Any());
    Assert.Same(start, ((ScreenEventChangeToScreen) screenEvents.Single()).screen);
    Assert.Equal(F.t(150, false), F.t(state.gameCoins.viewCoins, daily.blockScreenEvents.value));
    // A new state the same day finds no reward available.
    Assert.False(new FKRsStateModel(RxRef.a(false), analytics).dailyRewardsModel.isDailyRewardAvailable);
  }
}

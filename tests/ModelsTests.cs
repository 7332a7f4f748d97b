/*
 * Checks the game's models without driving a level. Remote config JSON is parsed into typed
 * settings, and a missing or unknown value makes the parse fail. The tests also cover offerwall
 * bans, car unlock pricing, coin and free-box balances, the coin HUD and box button, age-gated
 * data collection and stacked time-scale multipliers. They then cover level setup, world progress
 * with stars and unlocks, car skin unlocks, daily reward streaks and fuel refills. Several tests
 * build a second model from the same stored prefs to show that state survives a restart.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code;
using Assets.Code.Configuration;
using Assets.Code.Currency;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.Screens.enums;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.tlpiab;
using DG.Tweening;
using PlatformStore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ModelsTests : EngineTest {
  /// <summary>
  /// Shared common config, using single-quoted JSON. The missing-key and bad-screen cases below
  /// derive from it with string replacements, so the replaced fragments must stay spelled exactly
  /// as written here.
  /// </summary>
  const string commonJson = @"{
    'rate-us': {'delay-time': 30},
    'general-settings': {
      'always-refresh-banner': false,
      'show-banner-screens': ['Play', 'Settings'],
      'show-offerwall-screens': {
        'Start': {'banned-ad-networks': {}},
        'World Select': {'banned-ad-networks': {'Chartboost': 'sdk-handled', 'Kidoz': 'both'}}
      },
      'start-screen': {'more-games-enabled': true, 'rate-us-enabled': false}
    },
    'init': {'lorvarel-config-at-nth-level-load': 3, 'lorvarel-ads-at-nth-level-load': 4},
    'target-fps': 30,
    'analytics': {'experiment-name': 'fast', 'required-ab-test-capabilities': ['fps', 'teleport']},
    'rewarded-ad-required-to-win-a-car': false
  }";

  [Fact]
  public void theRemoteConfigParsesAndAMissingKeyFailsSoTheDefaultsStay() {
    // rightOrThrow takes the successful side of the parse result. Dashed keys come back as typed
    // members, such as 'delay-time' 30 becoming a 30-second duration and screen names becoming
    // ScreensEnum values.
    var common = Config.parse(commonJson, GameConfigCommon.parser).rightOrThrow;
    Assert.Equal(30, common.targetFPS);
    Assert.Equal(30f, common.rateUs.delayTime.seconds);
    Assert.Equal(new[] { ScreensEnum.Play, ScreensEnum.Settings }, common.general.showBannerScreens);
    Assert.Equal(4u, common.init.initLORVARELAdsAtNthLevelLoad);
    Assert.True(common.general.startScreenMoreGamesEnabled);
    Assert.Equal(Option<string>.None, common.analytics.experimentName);

    // Game-specific config with car select, coin prices and level finish rewards. The
    // guaranteed-win list [2, 5] comes back as unsigned counts and the cooldown as a duration.
    var fkrs = Config.parse(@"{
      'car-select': {
        'wrap-carousel-around': true, 'selected-page-items-scale': 1, 'adjacent-to-selected-page-items-scale': 0.5,
        'other-pages-items-scale': 0.5, 'space-between-selected-and-adjacent-pages': 800, 'space-between-other-pages': 600,
        'items-per-page': 3,
        'new-car-unlocking': {'car-unlock-cooldown': 3600, 'car-unlock-price-range': {'from': 100, 'to': 1100}}
      },
      'general-settings': {'world-unlock-duration-seconds': 60, 'day-unlocks': true},
      'coin-prices': {
        'lottery-price': 400, 'lottery-additional-car-price': 900, 'unlock-world-coin-price': 4000,
        'screens-to-show-buy-lottery-box-button': ['Car Select', 'Level Select']
      },
      'level-finish-rewards': {
        'base-car-win-chance': 0.1, 'guaranteed-car-win-after-x-plays': [2, 5], 'coins-per-travelled-meter': 0.2,
        'coins-earned-random-range': {'from': -0.1, 'to': 0.1}, 'finish-reward-cooldown-duration': 60
      }
    }", FKRsGameConfig.parser).rightOrThrow;
    Assert.Equal(3u, fkrs.carSelectCfg.itemsPerPage);
    Assert.Equal(400, fkrs.coins.lottery.boxPrice);
    Assert.Equal(new[] { ScreensEnum.CarSelect, ScreensEnum.LevelSelect }, fkrs.coins.screensToShowBuyBox);
    Assert.Equal(new[] { 2u, 5u }, fkrs.levelFinishSettings.guaranteedCarWinningAfter);
    Assert.Equal(60f, fkrs.levelFinishSettings.finishRewardedCooldown.seconds);

    var advanced = Config.parse(
      "{'max-fuel': 7, 'fuel-wait-seconds': 120, 'free-refills': true}", AdvancedMotoGameConfig.parser
    ).rightOrThrow.advancedSettings;
    Assert.Equal(7, advanced.maxFuel);
    Assert.Equal(120f, advanced.fuelWait.seconds);
    Assert.True(advanced.freeRefills);

    // Dropping the 'target-fps' entry makes the parse fail, and the error message names the
    // missing key.
    var missing = Config.parse(commonJson.Replace("'target-fps': 30,", ""), GameConfigCommon.parser);
    Assert.Contains("target-fps", missing.leftOrThrow.message);
    // A config without 'fuel-wait-seconds' fails, and so does one naming an unknown screen
    // ('Nowhere'). A bad value is rejected, not skipped.
    Assert.True(Config.parse("{'max-fuel': 7, 'free-refills': true}", AdvancedMotoGameConfig.parser).isLeft);
    Assert.True(Config.parse(commonJson.Replace("'Play'", "'Nowhere'"), GameConfigCommon.parser).isLeft);
  }

  [Fact]
  public void theOfferwallShowsOnAScreenUnlessItsNetworkIsBannedThereInThatMode() {
    var screens = Config.parse(commonJson, GameConfigCommon.parser).rightOrThrow.general.showOfferwallScreens;
    // Two factories build offerwalls for one ad network, one handled by the SDK and one by the
    // game. A ban entry applies per mode: 'sdk-handled' blocks only the SDK kind and 'both' blocks
    // either kind.
    LorvarelOfferwall sdk(AdNetwork n) => new LorvarelOfferwall(new SdkHandledOfferwallFns(n, () => { }, () => { }), default);
    LorvarelOfferwall game(AdNetwork n) =>
      new LorvarelOfferwall(new GameHandledOfferwallFns(n, RxRef.a(true), () => { }), default);

    // Start has an empty ban map, so every network shows there.
    Assert.True(screens[ScreensEnum.Start].shouldShowOfferwall(sdk(AdNetwork.Chartboost)));
    var worldSelect = screens[ScreensEnum.WorldSelect];
    // In World Select, Chartboost is banned only when SDK-handled and Kidoz in both modes.
    // UnityAds has no entry, so it still shows.
    Assert.False(worldSelect.shouldShowOfferwall(sdk(AdNetwork.Chartboost)));
    Assert.True(worldSelect.shouldShowOfferwall(game(AdNetwork.Chartboost)));
    Assert.False(worldSelect.shouldShowOfferwall(game(AdNetwork.Kidoz)));
    Assert.True(worldSelect.shouldShowOfferwall(sdk(AdNetwork.UnityAds)));
    // Play is not listed under 'show-offerwall-screens', so it gets no entry at all.
    Assert.False(screens.ContainsKey(ScreensEnum.Play));
  }

  [Fact]
  public void theCarUnlockPriceFallsWithTheRemainingTime() {
    // A six-hour cooldown and a price range of 300 to 1500. The price scales linearly with the
    // remaining time: 3 of 6 hours left gives 300 + (1500 − 300) × 0.5 = 900.
    var cfg = new NewCarUnlockingModelCfg(6.hours(), new Range(300, 1500));
    Assert.Equal(1500, cfg.carUnlockPrice(6.hours()));
    Assert.Equal(900, cfg.carUnlockPrice(3.hours()));
    Assert.Equal(300, cfg.carUnlockPrice(Duration.zero));
  }

  [Fact]
  public void coinsAndFreeBoxesAreSavedAtOnceWhileTheShownValueCatchesUpAndBothSurviveARestart() {
    // savedCoins is the stored balance and viewCoins feeds rx, the shown value. Raising savedCoins
    // alone leaves rx at 100 until viewCoins catches up by the same 50.
    var coins = new GameCoinsModel(RxRef.a(false));
    coins.coins = 100;
    coins.savedCoins += 50;
    Assert.Equal(100, coins.rx.value);
    coins.viewCoins += 50;
    Assert.Equal(150, coins.rx.value);
    // Taking 500 from a balance of 150 leaves the shown value at 0, not at a negative number.
    coins.coins -= 500;
    Assert.Equal(0, coins.viewCoins);
    coins.coins = 70;

    // Boxes follow the same split. Availability follows the saved count at once, while rxBoxes
    // stays 0 until the shown value is updated.
    var boxes = new GameFreeBoxesModel();
    Assert.False(boxes.isFreeBoxAvailable);
    boxes.savedBoxes += 2;
    Assert.Equal(0, boxes.rxBoxes.value);
    Assert.True(boxes.isFreeBoxAvailable);

    // Fresh models read the stored values back, so coins stay at 70 and boxes at 2 after a
    // restart.
    Assert.Equal(70, new GameCoinsModel(RxRef.a(false)).rx.value);
    Assert.Equal(2, new GameFreeBoxesModel().rxBoxes.value);
  }

  [Fact]
  public void theCoinHudCountsUpToANewValueAndShowsThePlusIconWhenAsked() {
    // The view's serialized fields are private, so the text, buy forwarder and plus icon are
    // injected by name before init.
    var view = add<GameCoinsView>("coins");
    var text = new GameObject("text").AddComponent<Text>();
    var buy = new GameObject("buy").AddComponent<UIClickForwarder>();
    var plus = new GameObject("plus");
    set(view, "currencyText", text);
    set(view, "buyCoins", buy);
    set(view, "plusIcon", plus);
    var viewCoins = RxRef.a(20);
    var showPlus = RxRef.a(false);
    view.init(viewCoins, showPlus);
    var clicks = 0;
    view.onBuyCoinsClicked.subscribe(_ => clicks++);

    Assert.Equal("20", text.text);
    Assert.False(plus.activeSelf);
    // A change to 220 counts up over time. After one second the text is somewhere between 70 and
    // 170, and after 2.2 seconds in total it reaches 220.
    viewCoins.value = 220;
    EngineLoop.runFor(1f);
    Assert.InRange(int.Parse(text.text), 70, 170);
    EngineLoop.runFor(1.2f);
    Assert.Equal("220", text.text);
    showPlus.value = true;
    Assert.True(plus.activeSelf);
    // A pointer click on the forwarder reaches onBuyCoinsClicked exactly once.
    ExecuteEvents.Execute(buy.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
    Assert.Equal(1, clicks);
  }

  [Fact]
  public void theBoxButtonLightsUpFromTheBoxPriceOrWithAFreeBox() {
    var button = add<BuyBoxButton>("box button");
    var colorBox = new GameObject("color");
    var grayBox = new GameObject("gray");
    var freeText = new GameObject("free").AddComponent<Text>();
    set(button, "shakeAnimation", button.gameObject.AddComponent<DOTweenAnimation>());
    set(button, "glitter", new GameObject("glitter").AddComponent<ParticleSystem>());
    set(button, "colorBox", colorBox);
    set(button, "grayBox", grayBox);
    set(button, "freeText", freeText);
    // Price 500 with 499 coins: the gray box shows. Reaching the price switches to the colored
    // box.
    var coins = RxRef.a(499);
    var freeBoxes = RxRef.a(0);
    new BuyBoxButton.Init(button, coins, 500, freeBoxes);

    Assert.True(grayBox.activeSelf);
    Assert.False(colorBox.activeSelf);
    coins.value = 500;
    Assert.True(colorBox.activeSelf);
    Assert.False(grayBox.activeSelf);
    // With no coins but one free box, the colored box shows again, together with the "free" label.
    coins.value = 0;
    freeBoxes.value = 1;
    Assert.True(colorBox.activeSelf);
    Assert.True(freeText.gameObject.activeSelf);
  }

  [Fact]
  public void dataCollectionIsAllowedFromAge13OrWithoutAnAge() {
    // Age 12 is refused, 13 is allowed, and an unknown age (None) is allowed.
    Assert.False(Settings.dataCollectionAllowed(F.some(new Age(12))).value);
    Assert.True(Settings.dataCollectionAllowed(F.some(new Age(13))).value);
    Assert.True(Settings.dataCollectionAllowed(Option<Age>.None).value);
  }

  [Fact]
  public void timeScaleMultipliersStackWhileActive() {
    // Active multipliers multiply into Time.timeScale: 0.5 × 1.5 = 0.75. Activating the zero
    // multiplier gives 0, and setting boost to 2 gives 0.5 × 2 = 1. With none active the scale is
    // 1.
    var slowMotion = TimeScaleMultiplier.a(0.5f);
    var pause = TimeScaleMultiplier.a(0, active: false);
    var boost = TimeScaleMultiplier.a(1.5f);
    Assert.Equal(0.75f, Time.timeScale);
    pause.active = true;
    Assert.Equal(0f, Time.timeScale);
    pause.active = false;
    boost.multiplier = 2;
    Assert.Equal(1f, Time.timeScale);
    slowMotion.active = boost.active = false;
    Assert.Equal(1f, Time.timeScale);
  }

  [Fact]
  public void aLevelPutsItsTerrainsOnTheTerrainLayerStraightensThemAndAnnouncesItsStart() {
    // One terrain is left on its default layer. The other is put on the Body layer and tilted on
    // both x and z.
    var flat = add<Ferr2DT_PathTerrain>("flat");
    var tilted = add<Ferr2DT_PathTerrain>("tilted");
    tilted.gameObject.layer = SRLayers.Body;
    tilted.transform.localRotation = Quaternion.Euler(10, 0, 30);
    Level started = null;
    // onLevelStart is a static event, so the handler is removed in finally and never reaches later
    // tests.
    System.Act<Level> onStart = l => started = l;
    Level.onLevelStart += onStart;
    try {
      var level = add<Level>("level");
      EngineLoop.frame();
      Assert.Same(level, started);
    }
    finally { Level.onLevelStart -= onStart; }
    // A terrain on the default layer moves to Terrain, while one already on Body keeps its layer.
    // The x tilt is cleared and the 30° z rotation is kept.
    Assert.Equal((int) SRLayers.Terrain, flat.gameObject.layer);
    Assert.Equal((int) SRLayers.Body, tilted.gameObject.layer);
    Assert.Equal(0, tilted.transform.localRotation.eulerAngles.x, 3);
    Assert.Equal(30, tilted.transform.localRotation.eulerAngles.z, 3);
  }

  /// <summary>
  /// Builds a finish result in which only won, time and backflips vary. Every other argument is
  /// fixed.
  /// </summary>
  static LevelCompletedData run(bool won, float time, int backflips = 0) => new LevelCompletedData(
    won, 0, 0, time, 60, F.some(new LevelCompletedAdvancedData(backflips, 0, false)), 100, 20,
    F.none<FinishPlace>(), F.none<float>(), false
  );

  static readonly TLPIAB.InitData appStore = new TLPIAB.InitData(TLPIAB.IOSInitData.instance);

  [Fact]
  public void worldProgressUnlocksLevelsInOrderKeepsBestTimesStarsAndUnlocksAndCountsWinsAcrossARestart() {
    // The offset of 12 lines the first level up with the 'Forest Level 13' achievement entry:
    // reach 30 seconds, or do 2 backflips.
    var world = Prefabs.asset<WorldBinding>();
    set(world, "_prefix", "Forest");
    set(world, "_numberOfLevels", 3);
    set(world, "levelIndexOffset", 12);
    world.advancedMode = true;
    world.iapData = new PermanentIAP(new IAPListing { title = "Forest" }, new Price(199), "forest", F.none<SweetPricingGroup>());
    set(world, "achievements", new List<WorldBinding.LevelAchievments> { new WorldBinding.LevelAchievments {
      sceneRef = new RuntimeSceneRef("Assets/Scenes/Forest Level 13.unity"),
      achievement1 = new WorldBinding.Achievment { type = WorldBinding.AchievementType.TIME, value = 30 },
      achievement2 = new WorldBinding.Achievment { type = WorldBinding.AchievementType.BACKFLIPS, value = 2 }
    } });
    var analytics = new ServicesTests.Recorded();
    // Each call builds a new WorldModel over the same binding, with an IAP setup that has no init
    // data. Calling it again stands in for a restart that reads the stored progress.
    System.Func<WorldModel> load = () => new WorldModel(
      new TLPIAB(F.none<TLPIAB.InitData>(), F.none<SweetPricingInitialized>()), world,
      ImmutableArray<CarsSkinModel>.Empty, ImmutableArray<CarsSkinModel>.Empty, analytics
    );
    var forest = load();
    LevelId first = new LevelId(0), second = new LevelId(1);

    Assert.True(forest.canPlayLevel(first));
    Assert.False(forest.canPlayLevel(second));
    // Starting twice before the first win makes that win report 2 tries. The earlier loss and the
    // later win report none.
    forest.levelStarted(first);
    forest.levelStarted(first);
    Assert.True(forest.levelCompleted(first, run(false, 20)).isNone);
    Assert.False(forest.canPlayLevel(second));
    // 40 s with 3 backflips misses the 30-second goal but meets the backflip goal. 25 s then meets
    // the time goal, and the backflip star reads GOT_BEFORE. Both results are records: the first
    // win, then 25 beating 40.
    var slow = forest.levelCompleted(first, run(true, 40, backflips: 3)).get;
    var fast = forest.levelCompleted(first, run(true, 25)).get;
    forest.unlockTimed(System.DateTime.Now.AddHours(1));
    forest.unlockPermanently();

    Assert.Equal(new[] { F.none<int>(), F.some(2), F.none<int>() }, analytics.events.Cast<AE_LevelFinished>().Select(e => e.triesUntilFirstCompletion));
    var never = AdvancedLevelResult.StarState.NEVER_GOT;
    var now = AdvancedLevelResult.StarState.GOT_NOW;
    Assert.Equal(new[] { now, never, now, never }, new[] { slow.star1, slow.star2, slow.star3, slow.specialStar });
    Assert.Equal(new[] { now, now, AdvancedLevelResult.StarState.GOT_BEFORE }, new[] { fast.star1, fast.star2, fast.star3 });
    Assert.True(slow.newRecord && fast.newRecord);
    // After the restart only the second level is open, the best time is 25 and three stars are
    // counted. Both the timed and the permanent unlock are still in place.
    var restarted = load();
    Assert.True(restarted.canPlayLevel(second));
    Assert.False(restarted.canPlayLevel(new LevelId(2)));
    Assert.Equal(25, restarted.bestTime(first));
    Assert.Equal(F.t(true, true, true, false), restarted.getCompletedAchievements(first));
    Assert.Equal(3, restarted.totalStars.value);
    Assert.True(restarted.isUnlocked && restarted.isUnlockedTimed);
    // A fresh result reports finishedTimes 2, matching the two wins above.
    Assert.Equal(2u, run(false, 0).finishedTimes.value);
  }

  [Fact]
  public void aCarSkinUnlockedForGoodOrBoughtStaysUnlockedAfterARestartWhileATemporaryUnlockDoesNot() {
    // Skins are built from car bindings whose id doubles as the name. They share one IAP instance
    // set up for the iOS store.
    System.Func<TLPIAB, string, CarsSkinModel> skin = (iab, id) => CarsSkinModel.a(iab, CarsTests.carBinding(id, id));
    var store = new TLPIAB(F.some(appStore), F.none<SweetPricingInitialized>());
    var skins = new[] { "jeep", "bus", "taxi" }.Select(id => skin(store, id)).ToArray();
    Assert.DoesNotContain(skins, s => s.isUnlocked.value);

    // Three unlock routes are used: temporary, permanent and purchase. All of them unlock at once.
    skins[0].unlockTemporary();
    skins[1].unlockPermanently();
    // Store.paying lets the purchase go through. It is reset in finally and the owned list is
    // cleared, so later tests start with no purchases.
    Store.paying = true;
    try {
      store.purchase(skins[2].iapData);
      Assert.True(skins.All(s => s.isUnlocked.value));
      var restarted = new TLPIAB(F.some(appStore), F.none<SweetPricingInitialized>());
      // A second IAP instance stands in for a restart. The temporary unlock is lost, while the
      // permanent and purchased skins stay unlocked.
      Assert.Equal(new[] { false, true, true }, new[] { "jeep", "bus", "taxi" }.Select(id => skin(restarted, id).isUnlocked.value));
    }
    finally {
      Store.paying = false;
      Store.owned.Clear();
    }
  }

  [Fact]
  public void theDailyRewardStreakGrowsOnConsecutiveDaysAndBreaksAfterAGapWhileTheClaimIsKeptForTheDay() {
    var analytics = new ServicesTests.Recorded();
    // Sets the stored last play day to the given number of days ago, which is what a new model
    // reads to judge the streak.
    System.Action<int> lastPlayed = days => PrefVal.player.dateTime("last-play-day", System.DateTime.Now).value = System.DateTime.Now.AddDays(-days);
    var today = new DailyRewardsModel(analytics);
    // A first run starts at streak 0 with the reward available. After a claim, a new model on the
    // same day has none available.
    Assert.Equal((0u, true), (today.streakLength, today.isDailyRewardAvailable));
    today.claimReward();
    Assert.False(new DailyRewardsModel(analytics).isDailyRewardAvailable);

    // A play one day back counts as consecutive and extends the streak to 1, then to 2. Two days
    // back breaks it to 0.
    lastPlayed(1);
    var tomorrow = new DailyRewardsModel(analytics);
    Assert.Equal((1u, true), (tomorrow.streakLength, tomorrow.isDailyRewardAvailable));
    tomorrow.claimReward();
    lastPlayed(1);
    Assert.Equal(2u, new DailyRewardsModel(analytics).streakLength);
    lastPlayed(2);
    var afterAGap = new DailyRewardsModel(analytics);

    Assert.Equal((0u, true), (afterAGap.streakLength, afterAGap.isDailyRewardAvailable));
    // After a claim the next reward opens at the start of tomorrow.
    Assert.Equal(System.DateTime.Today.AddDays(1), afterAGap.nextRewardAvailableAt);
    // Claims at streaks 0 and 1 are reported as days 1 and 2.
    Assert.Equal(new[] { 1u, 2u }, analytics.events.Cast<AE_ClaimDailyReward>().Select(e => e.day));
    // Day 3 pays coins, 75 × 3 = 225, on the left side of the reward. Day 10 pays 2 boxes on the
    // right side.
    Assert.Equal(F.some(75 * 3), new DailyRewardsModel(analytics).getDailyRewardByDay(3).reward.leftValue.map(c => c.amount));
    Assert.Equal(F.some(2), new DailyRewardsModel(analytics).getDailyRewardByDay(10).reward.rightValue.map(b => b.amount));
  }

  [Fact]
  public void fuelIsUsedRefillsAUnitPerWaitSinceTheLastRefillFillsUpAtOnceAndIsKeptAcrossARestart() {
    var settings = DefaultGameConfigs.advanced.advancedSettings;
    // One unit of fuel with the last refill 610 s ago. The numbers fit a 300-second wait: two
    // whole waits add 2 units, leaving about 290 s minus the simulated second until the next one.
    PrefVal.player.integer("advanced|fuel", 0).value = 1;
    PrefVal.player.dateTime("advanced|lastRefill", System.DateTime.Now).value = System.DateTime.Now.AddSeconds(-610);
    var fuel = new AdvancedGameModel(settings, null);
    Assert.Equal(1, fuel.currentFuel.value);
    EngineLoop.runFor(1.1f);
    Assert.Equal(3, fuel.currentFuel.value);
    Assert.InRange(fuel.timeTillRefill().TotalSeconds, 285, 290);

    // gotFuel adds one unit. After fullRefill, another gotFuel stays at 5, so the tank is full at
    // 5.
    fuel.gotFuel();
    Assert.Equal(4, fuel.currentFuel.value);
    fuel.fullRefill();
    fuel.gotFuel();
    Assert.Equal(5, fuel.currentFuel.value);
    // Using fuel restarts the wait from about 300 s, and a fresh model reads back the 4 units
    // left.
    fuel.useFuel();
    Assert.InRange(fuel.timeTillRefill().TotalSeconds, 295, 300);
    EngineLoop.runFor(1.1f);
    Assert.Equal(4, new AdvancedGameModel(settings, null).currentFuel.value);
  }
}

/*
 * Holds built-in default game settings, the data structs that carry them, and parsers that build
 * the same structs from named keys in a loaded config. DefaultGameConfigs fills the structs
 * directly in code. The `Parser` fields read each key and pass the values, in constructor order,
 * to the same constructors. Nested sections are read through `cfg.get` with a sub-parser.
 * `FKRsGameConfig` wraps `FKRsGameCfgData` and forwards its fields. Static initializers run in
 * textual order, so a default that another default uses must be declared above it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Screens.enums;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using static com.beltelor.LORVARELLib.Configuration.ConfigExts;
using static com.beltelor.LORVARELLib.Configuration.Config;
using static com.beltelor.LORVARELLib.Configuration.IConfigExts;
using static com.beltelor.LORVARELLib.Data.DurationExts;

namespace Assets.Code.Configuration {
  public static class DefaultGameConfigs {
    /// <summary>
    /// Passed as the show-banner-screens list of generalGameSettings below. It must stay declared
    /// above that field, because the initializer reads it.
    /// </summary>
    static readonly ImmutableArray<ScreensEnum> showBannerScreens = ImmutableArray.Create(
      ScreensEnum.Play, ScreensEnum.LevelFinished, ScreensEnum.CarSelect
    );
    /// <summary>
    /// One options object, with an empty ban dictionary, is shared by the Start, CarSelect and
    /// LevelFinished entries below. Changing its dictionary would change all three screens at once.
    /// </summary>
    static readonly ShowOfferwallScreenOpts defaultShowOfferwallScreenOpts =
      new ShowOfferwallScreenOpts(new Dictionary<AdNetwork, ShowOfferwallScreenOpts.BanMode>());
    /// <summary>
    /// Only WorldSelect bans an ad network: Chartboost, in SDKHandled mode. Screens that are not
    /// keys here, such as Play, have no entry at all.
    /// </summary>
    static readonly Dictionary<ScreensEnum, ShowOfferwallScreenOpts> showOfferwallScreens = new Dictionary<ScreensEnum, ShowOfferwallScreenOpts> {
      {ScreensEnum.Start, defaultShowOfferwallScreenOpts},
      {ScreensEnum.CarSelect, defaultShowOfferwallScreenOpts},
      {
        ScreensEnum.WorldSelect, new ShowOfferwallScreenOpts(new Dictionary<AdNetwork, ShowOfferwallScreenOpts.BanMode> {
          { AdNetwork.Chartboost, ShowOfferwallScreenOpts.BanMode.SDKHandled },
        })
      },
      {ScreensEnum.LevelFinished, defaultShowOfferwallScreenOpts},
    };
    /// <summary>
    /// The delay is 120 seconds. rateUsParser builds the same value from "delay-time", which it
    /// reads as seconds.
    /// </summary>
    static readonly RateUsData rateUs = new RateUsData(Duration.fromSeconds(120));
    /// <summary>
    /// The arguments follow the order that generalGameSettingsParser reads: always-refresh-banner =
    /// true, the banner screens, the offerwall screens, then more-games-enabled = false and
    /// rate-us-enabled = false.
    /// </summary>
    static readonly GeneralGameSettings generalGameSettings = new GeneralGameSettings(
      // On android if we send this while banner is changing its position
      // the added banner becomes unusable.
      true, showBannerScreens, showOfferwallScreens, false, false
    );
    static readonly InitGameSettings initGameSettings = new InitGameSettings(
      // We want additional sdks/abtesting/other services to be configured as soon
      // as possible, out of caution we set it up at first level load
      initLorvarelConfigAtNthLevelLoad: 1,
      // We initialize ads as soon as possible: 2nd level load is the name of the game
      initLorvarelAdsAtNthLevelLoad: 2
    );
    /// <summary>
    /// The positional arguments match GameConfigCommon.parser's keys. The values give a target of
    /// 60 FPS, analytics with no experiment name, and a rewarded ad required to win a car.
    /// </summary>
    public static readonly GameConfigCommon common = new GameConfigCommon(
      rateUs, generalGameSettings, initGameSettings, 60, new AnalyticsData(Option<string>.None), true
    );
    /// <summary>
    /// Allows at most 5 fuel with a 5-minute wait. freeRefills simply takes the value of
    /// Defines.ALL_CONTENT_UNLOCKED.
    /// </summary>
    public static readonly AdvancedMotoGameConfig advanced = new AdvancedMotoGameConfig(
      new AdvancedSettings(
        maxFuel: 5,
        fuelWait: 5.minutes(),
        freeRefills: Defines.ALL_CONTENT_UNLOCKED
      )
    );
    /// <summary>
    /// Builds the kids config in code. Each override falls back when None. For example, fkrs(None,
    /// None) gives a base win chance of 0.01 and guaranteed wins after 3, 10, 20 and 35 plays,
    /// while fkrs(0.05f.some(), None) changes only the chance. The coins and rewards arguments are
    /// unnamed but sit in their declared positions, so they line up with the constructor.
    /// </summary>
    public static FKRsGameConfig fkrs(
      Option<float> baseCarWinningChanceOverride, Option<ImmutableArray<uint>> guaranteedCarWinningAfterOverride
    ) => new FKRsGameConfig(new FKRsGameCfgData(
      carSelectCfg: new CarSelectCfg(
        wrapCarouselAround: true,
        selectedPageItemsScale: 1.05f,
        adjacentToSelectedPageItemsScale: 0.7f,
        otherPagesItemsScale: 0.7f,
        spaceBetweenSelectedAndAdjacentPages: 860,
        spaceBetweenOtherPages: 660,
        itemsPerPage: 4,
        newCarUnlockingModel: new NewCarUnlockingModelCfg(
          carUnlockCooldown: 6.hours(),
          carUnlockPriceRange: new Range(1500, 1500)
        )
      ),
      generalKids: new GeneralGameSettingsKids(
        worldUnlockDuration: 90,
        dayUnlocks: false
      ),
      new CoinsSettings(
        lottery: new CoinsSettings.Lottery(boxPrice: 500, additionalCarPrice: 1000),
        worldCoinPrice: 5000,
        ImmutableArray.Create(
          ScreensEnum.CarSelect
        )
      ), 
      new LevelFinishRewards(
        baseCarWinningChance: baseCarWinningChanceOverride.getOrElse(0.01f),
        guaranteedCarWinningAfter: guaranteedCarWinningAfterOverride.getOrElse(ImmutableArray.Create(3u, 10u, 20u, 35u)),
        coinsPerUnit: 0.1f,
        randomBar: new FRange(-0.15f, 0.1f),
        finishRewardedCooldown: 2.minutes()
      )
    ));
  }

  // for kids we show a different screen prior to win a car
  [PublicAPI] public struct FKRsGameCfgData {
    public readonly CarSelectCfg carSelectCfg;
    public readonly GeneralGameSettingsKids generalKids;
    public readonly CoinsSettings coins;
    public readonly LevelFinishRewards levelFinishSettings;

    public FKRsGameCfgData(
      CarSelectCfg carSelectCfg, GeneralGameSettingsKids generalKids, CoinsSettings coins,
      LevelFinishRewards levelFinishSettings
    ) {
      this.carSelectCfg = carSelectCfg;
      this.generalKids = generalKids;
      this.coins = coins;
      this.levelFinishSettings = levelFinishSettings;
    }
    
    /// <summary>
    /// Reads four sub-sections: "car-select", "general-settings", "coin-prices" and
    /// "level-finish-rewards". The sub-parsers it names are declared further down. This still works
    /// because they are referenced inside the lambda, which runs only at parse time, after all
    /// static fields are set.
    /// </summary>
    public static readonly Parser<FKRsGameCfgData> parser = configParser.flatMapTry((path, subConfig) =>
      new FKRsGameCfgData(
        subConfig.get("car-select", carSelectCfgParser),
        subConfig.get("general-settings", generalGameSettingsKidsParser),
        subConfig.get("coin-prices", coinsSettingsParser),
        subConfig.get("level-finish-rewards", levelFinishRewardsParser)
      )
    );

    /// <summary>
    /// Arguments go in the CarSelectCfg constructor's order. The two spacing keys are ints,
    /// "items-per-page" is unsigned, and the unlock model comes from
    /// NewCarUnlockingModelCfg.parser.
    /// </summary>
    public static readonly Parser<CarSelectCfg> carSelectCfgParser = configParser.flatMapTry((path, cfg) =>
      new CarSelectCfg(
        cfg.getBool("wrap-carousel-around"),
        cfg.getFloat("selected-page-items-scale"),
        cfg.getFloat("adjacent-to-selected-page-items-scale"),
        cfg.getFloat("other-pages-items-scale"),
        cfg.getInt("space-between-selected-and-adjacent-pages"),
        cfg.getInt("space-between-other-pages"),
        cfg.getUInt("items-per-page"),
        cfg.get("new-car-unlocking", NewCarUnlockingModelCfg.parser)
      )
    );

    /// <summary>
    /// The world unlock duration is a float number of seconds; the default in fkrs is 90.
    /// </summary>
    public static readonly Parser<GeneralGameSettingsKids> generalGameSettingsKidsParser = configParser.flatMapTry((path, cfg) =>
      new GeneralGameSettingsKids(
        cfg.getFloat("world-unlock-duration-seconds"),
        cfg.getBool("day-unlocks")
      )
    );

    /// <summary>
    /// The key names differ from the field names: "lottery-price" becomes boxPrice. The screen list
    /// is parsed entry by entry with GameConfigCommon.screensParser and then frozen into an
    /// ImmutableArray.
    /// </summary>
    public static readonly Parser<CoinsSettings> coinsSettingsParser = configParser.flatMapTry((path, cfg) => 
      new CoinsSettings(
        new CoinsSettings.Lottery(cfg.getInt("lottery-price"), cfg.getInt("lottery-additional-car-price")),
        cfg.getInt("unlock-world-coin-price"),
        cfg.getList("screens-to-show-buy-lottery-box-button", GameConfigCommon.screensParser).ToImmutableArray()
      )
    );

    /// <summary>
    /// "coins-per-travelled-meter" fills coinsPerUnit, and "coins-earned-random-range" fills
    /// randomBar. The guaranteed-win list is read with uintParser, so its entries are unsigned
    /// counts.
    /// </summary>
    public static readonly Parser<LevelFinishRewards> levelFinishRewardsParser = configParser.flatMapTry((path, cfg) =>
      new LevelFinishRewards(
        cfg.getFloat("base-car-win-chance"),
        cfg.getList("guaranteed-car-win-after-x-plays", uintParser).ToImmutableArray(),
        cfg.getFloat("coins-per-travelled-meter"),
        cfg.getFRange("coins-earned-random-range"),
        cfg.get("finish-reward-cooldown-duration", Duration.configParser)
      )
    );
  }

  /// <summary>
  /// Exposes the wrapped data through expression-bodied properties. Each property reads data on
  /// every call rather than holding its own copy of a field.
  /// </summary>
  [PublicAPI] public class FKRsGameConfig : IGameSpecificConfig, IImmediateConfig {
    public const uint version = 4u;

    public readonly FKRsGameCfgData data;
    public CarSelectCfg carSelectCfg => data.carSelectCfg;
    public GeneralGameSettingsKids generalKids => data.generalKids;
    public CoinsSettings coins => data.coins;
    public LevelFinishRewards levelFinishSettings => data.levelFinishSettings;

    public FKRsGameConfig(FKRsGameCfgData data) {
      this.data = data;
    }
    
    public override string ToString() =>
      $"{nameof(FKRsGameConfig)}[" +
      $"{nameof(data)}: {data}" +
      "]";
   
    /// <summary>
    /// Reuses the data parser and only wraps a successful result in a new FKRsGameConfig.
    /// </summary>
    public static readonly Parser<FKRsGameConfig> parser =
      FKRsGameCfgData.parser.map((path, t) => new FKRsGameConfig(t));
  }

  // for all games, kid-version and original
  [PublicAPI] public struct GameConfigCommon {
    public const int version = 1;

    public readonly RateUsData rateUs;
    public readonly GeneralGameSettings general;
    public readonly InitGameSettings init;
    public readonly int targetFPS;
    public readonly AnalyticsData analytics;
    public readonly bool rewardedAdRequiredToWinCar;

    public GameConfigCommon(
      RateUsData rateUs, GeneralGameSettings general, InitGameSettings init, int targetFPS,
      AnalyticsData analytics, bool rewardedAdRequiredToWinCar
    ) {
      this.rateUs = rateUs;
      this.general = general;
      this.init = init;
      this.targetFPS = targetFPS;
      this.analytics = analytics;
      this.rewardedAdRequiredToWinCar = rewardedAdRequiredToWinCar;
    }

    public override string ToString() =>
      $"{nameof(GameConfigCommon)}[" +
      $"{nameof(rateUs)}: {rateUs}, " +
      $"{nameof(general)}: {general}, " +
      $"{nameof(init)}: {init}, " +
      $"{nameof(targetFPS)}: {targetFPS}" +
      $"{nameof(analytics)}: {analytics}" +
      "]";

    // Parsers
    public static readonly Parser<ScreensEnum> screensParser = stringParser.flatMap((path, s) => s.parseScreensEnum());
    /// <summary>
    /// "delay-time" is read as a float and treated as seconds; for example, 120 becomes a
    /// two-minute duration.
    /// </summary>
    public static readonly Parser<RateUsData> rateUsParser = configParser.flatMapTry((path, cfg) =>
      new RateUsData(Duration.fromSeconds(cfg.getFloat("delay-time")))
    );

    /// <summary>
    /// An empty "experiment-name" gives None through nonEmptyOpt. A non-empty name is kept only if
    /// every required capability string parses. For example, ["fps"] keeps the name, while ["fps",
    /// "x"] turns it into None. An empty list keeps the name, because All over no items is true.
    /// </summary>
    public static readonly Parser<AnalyticsData> analyticsParser = configParser.flatMapTry((path, cfg) =>
      new AnalyticsData(
        cfg.getString("experiment-name").nonEmptyOpt()
          .filter((it) => {
            // The capability list is read inside the predicate, so it is taken from the same
            // analytics section as the experiment name.
            var capabilities = cfg.getList("required-ab-test-capabilities", stringParser);
            return capabilities.All(s => {
              var capability = ABTestCapability_.parse(s);
              // Logs only when debug logging is on. Because All stops at the first false result,
              // only the first unknown capability is logged.
              if (capability.isNone && Log.isDebug) Log.rdebug($"Unknown A/B test capability: '{s}', skipping.");

              return capability.isSome;
            });
          })
      )
    );
    
    /// <summary>
    /// Both values are unsigned level-load counts. The defaults are 1 for the config setup and 2
    /// for ads.
    /// </summary>
    public static readonly Parser<InitGameSettings> initGameSettingsParser = configParser.flatMapTry((path, cfg) =>
      new InitGameSettings(cfg.getUInt("lorvarel-config-at-nth-level-load"), cfg.getUInt("lorvarel-ads-at-nth-level-load"))
    );

    /// <summary>
    /// The sub-parsers used here, such as generalGameSettingsParser, are declared below. They are
    /// read inside the lambda, so they are already set when parsing runs. Moving such a reference
    /// out of the lambda would read the field before its initializer has run.
    /// </summary>
    public static readonly Parser<GameConfigCommon> parser = configParser.flatMapTry((path, cfg) =>
      new GameConfigCommon(
        cfg.get("rate-us", rateUsParser),
        cfg.get("general-settings", generalGameSettingsParser),
        cfg.get("init", initGameSettingsParser),
        cfg.getInt("target-fps"),
        cfg.get("analytics", analyticsParser),
        cfg.getBool("rewarded-ad-required-to-win-a-car")
      )
    );

    /// <summary>
    /// Screen names in "show-banner-screens" and the keys of "show-offerwall-screens" both go
    /// through screensParser. Each offerwall value is parsed by showOfferwallScreenParser.
    /// </summary>
    public static readonly Parser<GeneralGameSettings> generalGameSettingsParser = configParser.flatMapTry((path, cfg) =>
      new GeneralGameSettings(
        cfg.getBool("always-refresh-banner"),
        cfg.getList("show-banner-screens", screensParser).ToImmutableArray(),
        cfg.getDict("show-offerwall-screens", screensParser, showOfferwallScreenParser),
        cfg.getBool("start-screen.more-games-enabled"),
        cfg.getBool("start-screen.rate-us-enabled")
      )
    );

    /// <summary>
    /// Keys of "banned-ad-networks" are parsed by AdNetwork_.cfgParser and values by banModeParser,
    /// into the dictionary ShowOfferwallScreenOpts holds.
    /// </summary>
    public static readonly Parser<ShowOfferwallScreenOpts> showOfferwallScreenParser = configParser.flatMapTry((path, cfg) =>
      new ShowOfferwallScreenOpts(cfg.getDict("banned-ad-networks", AdNetwork_.cfgParser, banModeParser))
    );

    /// <summary>
    /// Matches exact, case-sensitive strings, so "SDK-handled" or "sdk_handled" yields None, just
    /// like any other unlisted value.
    /// </summary>
    public static readonly Parser<ShowOfferwallScreenOpts.BanMode> banModeParser = stringParser.flatMap((path, s) => {
      if      (s == "game-handled") return ShowOfferwallScreenOpts.BanMode.GameHandled.some();
      else if (s == "sdk-handled")  return ShowOfferwallScreenOpts.BanMode.SDKHandled.some();
      else if (s == "both")         return ShowOfferwallScreenOpts.BanMode.Both.some();
      else                          return Option<ShowOfferwallScreenOpts.BanMode>.None;
    });
  }

  // We don't have extra config for game but we call immediate setup
  public class NoGameSpecificConfig : IGameSpecificConfig, IImmediateConfig {
    /// <summary>
    /// The constructor is private, so outside this class the only instance is the one in this
    /// static field.
    /// </summary>
    NoGameSpecificConfig() {}
    public static NoGameSpecificConfig instance = new NoGameSpecificConfig();
  }

  public static class ABTestCapability_ {
    /// <summary>
    /// Accepts exactly two strings. Any other value, including different casing, returns None,
    /// which analyticsParser treats as an unknown capability.
    /// </summary>
    public static Option<ABTestCapability> parse(string s) {
      switch (s) {
        case "fps": return ABTestCapability.FPS.some();
        case "rewarded-ad-required-to-win-a-car": return ABTestCapability.RewardedWinCar.some();
        default: return Option<ABTestCapability>.None;
      }
    }
  }

  [PublicAPI] public struct AnalyticsData {
    public readonly Option<string> experimentName;

    public AnalyticsData(Option<string> experimentName) { this.experimentName = experimentName; }

    public override string ToString() =>
      $"{nameof(AnalyticsData)}[" +
      $"{nameof(experimentName)}: {experimentName}" +
      "]";
  }
  
  /// <summary>
  /// In fkrs the defaults are a 500 box price, a 1000 additional-car price, a world price of 5000
  /// coins, and a buy-box button shown only on CarSelect.
  /// </summary>
  public struct CoinsSettings {
    public readonly Lottery lottery;
    public readonly int worldCoinPrice;
    public readonly ImmutableArray<ScreensEnum> screensToShowBuyBox;

    public CoinsSettings(Lottery lottery, int worldCoinPrice, ImmutableArray<ScreensEnum> screensToShowBuyBox) {
      this.lottery = lottery;
      this.worldCoinPrice = worldCoinPrice;
      this.screensToShowBuyBox = screensToShowBuyBox;
    }
    
    public override string ToString() =>
      $"{nameof(CoinsSettings)}[" +
      $"{nameof(lottery)}: {lottery}, " +
      $"{nameof(worldCoinPrice)}: {worldCoinPrice}, " +
      $"{nameof(screensToShowBuyBox)}: {screensToShowBuyBox}, " +
      "]";

    // Lottery shows either through button or coin overlay from lottery button
    [PublicAPI] public struct Lottery {
      public readonly int boxPrice;
      public readonly int additionalCarPrice;

      public Lottery(int boxPrice, int additionalCarPrice) {
        this.boxPrice = boxPrice;
        this.additionalCarPrice = additionalCarPrice;
      }
      
      public override string ToString() =>
        $"{nameof(Lottery)}[" +
        $"{nameof(boxPrice)}: {boxPrice}, " +
        $"{nameof(additionalCarPrice)}: {additionalCarPrice}" +
        "]";
    }
  }

  /// <summary>
  /// The fkrs defaults are coinsPerUnit 0.1, randomBar from -0.15 to 0.1, and a 2-minute
  /// finishRewardedCooldown.
  /// </summary>
  [PublicAPI] public struct LevelFinishRewards {
    public readonly float baseCarWinningChance;
    public readonly float coinsPerUnit;
    public readonly FRange randomBar;
    /// Car will be given to the player every X'th level finish.
    public readonly ImmutableArray<uint> guaranteedCarWinningAfter;
    public readonly Duration finishRewardedCooldown;

    public LevelFinishRewards(
      float baseCarWinningChance,
      ImmutableArray<uint> guaranteedCarWinningAfter,
      float coinsPerUnit, FRange randomBar, Duration finishRewardedCooldown
    ) {
      this.baseCarWinningChance = baseCarWinningChance;
      this.guaranteedCarWinningAfter = guaranteedCarWinningAfter;
      this.coinsPerUnit = coinsPerUnit;
      this.randomBar = randomBar;
      this.finishRewardedCooldown = finishRewardedCooldown;
    }
    
    public override string ToString() {
      return
        $"{nameof(LevelFinishRewards)}[" +
        $"{nameof(baseCarWinningChance)}: {baseCarWinningChance}, " +
        $"{nameof(guaranteedCarWinningAfter)}: {guaranteedCarWinningAfter}, " +
        $"{nameof(coinsPerUnit)}: {coinsPerUnit}, " +
        $"{nameof(randomBar)}: {randomBar}, " +
        $"{nameof(finishRewardedCooldown)}: {finishRewardedCooldown}, " +
        "]";
    }
  }

  /// <summary>
  /// Stores the world price as uint, while CoinsSettings.worldCoinPrice is an int.
  /// </summary>
  [PublicAPI] public struct WorldBuyScreen {
    public readonly uint worldCoinPrice;

    public WorldBuyScreen(uint worldCoinPrice) {
      this.worldCoinPrice = worldCoinPrice;
    }
    
    public override string ToString() =>
      $"{nameof(WorldBuyScreen)}[" +
      $"{nameof(worldCoinPrice)}: {worldCoinPrice}, " +
      "]";
  }

  public struct NewCarUnlockingModelCfg {
    public readonly Duration carUnlockCooldown;
    public readonly Range carUnlockPriceRange;

    public NewCarUnlockingModelCfg(Duration carUnlockCooldown, Range carUnlockPriceRange) {
      this.carUnlockCooldown = carUnlockCooldown;
      this.carUnlockPriceRange = carUnlockPriceRange;
    }

    /// <summary>
    /// The remaining time is divided by the full cooldown, and the cast on the left operand makes
    /// this a float division. For example, 3 of 6 hours gives 10,800,000 / 21,600,000 = 0.5, which
    /// indexes the price range through Percentage. A zero cooldown makes the ratio infinite or NaN.
    /// </summary>
    public int carUnlockPrice(Duration timeRemaining) =>
      carUnlockPriceRange[new Percentage((float) timeRemaining.millis / carUnlockCooldown.millis)];
    
    public override string ToString() =>
      $"{nameof(NewCarUnlockingModelCfg)}[" +
      $"{nameof(carUnlockCooldown)}: {carUnlockCooldown}, " +
      $"{nameof(carUnlockPriceRange)}: {carUnlockPriceRange}" +
      "]";

    /// <summary>
    /// The cooldown is parsed with Duration.configParser. The price range is read as an integer
    /// range with getIRange, matching the Range field.
    /// </summary>
    public static readonly Parser<NewCarUnlockingModelCfg> parser = configParser.flatMapTry((_, cfg) =>
      new NewCarUnlockingModelCfg(
        cfg.get("car-unlock-cooldown", Duration.configParser),
        cfg.getIRange("car-unlock-price-range")
      )
    );
  }
}

/*
 * Bundles every dependency the screens init part needs into one immutable object of readonly
 * fields. The full constructor copies each argument unchanged. The shorter constructor fills most
 * of them from MainControllerInitArgs and its common models init part, and takes only the per-game
 * pieces as parameters. The fields are only assigned in the constructors, so an instance cannot
 * change after it is built.
 */
using System.Collections.Immutable;
using Code;
using Code.Screens.Forwarded;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.tlpiab;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Init {
  public sealed class ScreensInitPartArgs {
    public readonly DataForGameType gameData;
    public readonly GameFlavor gameFlavor;
    public readonly ImmutableArray<WorldModel> wModels;
    public readonly GamePrefs gamePrefs;
    public readonly ScreensBinding screens;
    public readonly RateUs rateUs;
    public readonly RectTransform additionalButtonsPanel;
    /// <summary>
    /// A shared reactive reference: a screen that writes it changes the world seen by every other
    /// holder of the same reference.
    /// </summary>
    public readonly IRxRef<WorldModel> selectedWorld;
    /// <summary>
    /// Kept apart from the main args so each game can choose it; the short constructor takes it as
    /// a parameter.
    /// </summary>
    public readonly bool useParentalGate;
    public readonly bool useFirstSessionExperience;
    public readonly Audio coinCollectSound;
    public readonly Subject<ScreenEvent> eventStream;
    public readonly AdsInitPart adsPart;
    public readonly Ferr2DT_PathTerrain menuTerrain;
    public readonly LORVARELAnalytics analytics;
    public readonly ITLPIAB iab;
    /// <summary>
    /// Delayed-init subsystems, so the configuration may not be available yet when this object is
    /// built.
    /// </summary>
    public readonly IDelayedInitSubsystem<LORVARELConfig> lorvarelConfig;
    public readonly GameConfigCommon gameConfigCommon;
    public readonly IGameSpecificConfig gameConfig;
    public readonly DialogFactory dialogFactory;
    public readonly IDelayedInitSubsystem<TLPXPromoStatefulConfig> lorvarelXPromoConfig;
    public readonly IRxVal<bool> somethingEverPurchased;
    /// <summary>
    /// Empty when the game has no car unlocks, so readers must handle the missing case.
    /// </summary>
    public readonly Option<CarUnlocksController> carUnlocksController;
    public readonly ScreenController.IgnoreBackClicks ignoreBackPresses;
    public readonly AdNetworkIdentifierFields adnetIdentifierFields;
    /// <summary>
    /// Optional, taken as given from the main args in the short constructor.
    /// </summary>
    public readonly Option<GreedyGamePromotion.Init> ggPromotion;

    /// <summary>
    /// Arguments map one to one onto the fields of the same name; nothing is validated or defaulted
    /// here.
    /// </summary>
    public ScreensInitPartArgs(
      DataForGameType gameData, GameFlavor gameFlavor, ImmutableArray<WorldModel> wModels, GamePrefs gamePrefs,
      ScreensBinding screens, RateUs rateUs, RectTransform additionalButtonsPanel, IRxRef<WorldModel> selectedWorld,
      AdsInitPart adsPart, Ferr2DT_PathTerrain menuTerrain, LORVARELAnalytics analytics, ITLPIAB iab,
      IDelayedInitSubsystem<LORVARELConfig> lorvarelConfig, GameConfigCommon gameConfigCommon, IGameSpecificConfig gameConfig, 
      DialogFactory dialogFactory, IDelayedInitSubsystem<TLPXPromoStatefulConfig> lorvarelXPromoConfig, 
      Option<CarUnlocksController> carUnlocksController, ScreenController.IgnoreBackClicks ignoreBackPresses,
      bool useParentalGate, bool useFirstSessionExperience, Audio coinCollectSound, 
      Subject<ScreenEvent> eventStream, IRxVal<bool> somethingEverPurchased, AdNetworkIdentifierFields adnetIdentifierFields,
      Option<GreedyGamePromotion.Init> ggPromotion
    ) {
      this.gameData = gameData;
      this.gameFlavor = gameFlavor;
      this.wModels = wModels;
      this.gamePrefs = gamePrefs;
      this.screens = screens;
      this.rateUs = rateUs;
      this.additionalButtonsPanel = additionalButtonsPanel;
      this.selectedWorld = selectedWorld;
      this.useParentalGate = useParentalGate;
      this.useFirstSessionExperience = useFirstSessionExperience;
      this.coinCollectSound = coinCollectSound;
      this.eventStream = eventStream;
      this.somethingEverPurchased = somethingEverPurchased;
      this.adnetIdentifierFields = adnetIdentifierFields;
      this.carUnlocksController = carUnlocksController;
      this.adsPart = adsPart;
      this.menuTerrain = menuTerrain;
      this.analytics = analytics;
      this.iab = iab;
      this.lorvarelConfig = lorvarelConfig;
      this.gameConfigCommon = gameConfigCommon;
      this.gameConfig = gameConfig;
      this.dialogFactory = dialogFactory;
      this.lorvarelXPromoConfig = lorvarelXPromoConfig;
      this.ignoreBackPresses = ignoreBackPresses;
      this.ggPromotion = ggPromotion;
    }

    /// <summary>
    /// Always sets GameFlavor.PonyA; the world models, game prefs and menu terrain come from
    /// args.commonArgs, the rest of the shared fields from args itself.
    /// </summary>
    public ScreensInitPartArgs(
      MainControllerInitArgs args, DataForGameType gameData, IRxRef<WorldModel> selectedWorld, AdsInitPart adsPart,
      IGameSpecificConfig gameConfig, Option<CarUnlocksController> carUnlocksControllerOpt, 
      bool useParentalGate, bool useFirstSessionExperience
    ) : this(
        gameData, GameFlavor.PonyA,
        args.commonArgs.modelsInitPart.wModels, args.commonArgs.modelsInitPart.gamePrefs,
        args.screens, args.rateUs, args.additionalButtonsPanel, selectedWorld, adsPart, args.commonArgs.menuTerrain,
        args.analytics, args.iab, args.lorvarelConfig, args.gameConfigCommon, gameConfig, args.dialogFactory, args.lorvarelXPromoConfig,
        carUnlocksControllerOpt, args.ignoreBackPresses, useParentalGate, useFirstSessionExperience, args.coinCollectSound, 
        args.eventStream, args.somethingEverPurchased, args.adNetIdentifierFields, args.ggPromotion
    ) { }
  }
}

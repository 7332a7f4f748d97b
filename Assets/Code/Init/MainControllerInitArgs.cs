/*
 * Holds the start-up inputs as read-only fields set once in the constructors, with no checks.
 * MainControllerInitArgs carries the services, UI and configuration that the variant subclasses
 * use to build their parts. Its commonArgs field is the only part handed to the shared init
 * coroutine.
 */
using Assets.Code.Configuration;
using Assets.Code.GameType;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.UI;
using Assets.Code.Utils;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Init {
    public class MainControllerInitArgs {
        public readonly ScreensBinding screens;
        public readonly ITLPIAB iab;
        public readonly RateUs rateUs;
        /// <summary>
        /// Parent for the cloned coins view and lottery button in the FKR variant.
        /// </summary>
        public readonly RectTransform additionalButtonsPanel;
        public readonly OfferwallButtonPositions offerwall;
        /// <summary>
        /// Passed to the pony customise screen.
        /// </summary>
        public readonly IRxVal<bool> unlockedAll;
        public readonly LORVARELAnalytics analytics;
        public readonly IDelayedInitSubsystem<LORVARELAds> ads;
        public readonly IDelayedInitSubsystem<com.beltelor.ObroVia.Configuration.LORVARELConfig> lorvarelConfig;
        public readonly GameConfigCommon gameConfigCommon;
        public readonly DialogFactory dialogFactory;
        /// <summary>
        /// Passed to the buy-coins screen in the FKR variant.
        /// </summary>
        public readonly Future<Unit> noAdsDisabled;
        public readonly IDelayedInitSubsystem<com.beltelor.ObroVia.Configuration.TLPXPromoStatefulConfig> lorvarelXPromoConfig;
        public readonly Audio coinCollectSound;
        /// <summary>
        /// Shared event stream given to the lottery, buy-coins, buy-box and daily-reward screens.
        /// </summary>
        public readonly Subject<ScreenEvent> eventStream;
        /// <summary>
        /// The subset of arguments the shared init coroutine reads directly.
        /// </summary>
        public readonly MainControllerCommonArgs commonArgs;
        public readonly IRxVal<bool> somethingEverPurchased;
        public readonly ScreenController.IgnoreBackClicks ignoreBackPresses;
        public readonly AdNetworkIdentifierFields adNetIdentifierFields;
        /// <summary>
        /// Forwarded to the ads part only by the FKR variant. The other variants pass None instead.
        /// </summary>
        public readonly Option<Assets.Code.Ads.GreedyGame.GreedyGamePromotion.Init> ggPromotion;

        public MainControllerInitArgs(
            ScreensBinding screens, ITLPIAB iab, RateUs rateUs, RectTransform additionalButtonsPanel,
            OfferwallButtonPositions offerwall, IRxVal<bool> unlockedAll, LORVARELAnalytics analytics,
            IDelayedInitSubsystem<LORVARELAds> ads,
            IDelayedInitSubsystem<com.beltelor.ObroVia.Configuration.LORVARELConfig> lorvarelConfig,
            GameConfigCommon gameConfigCommon, DialogFactory dialogFactory, Future<Unit> noAdsDisabled,
            IDelayedInitSubsystem<com.beltelor.ObroVia.Configuration.TLPXPromoStatefulConfig> lorvarelXPromoConfig,
            Audio coinCollectSound, Subject<ScreenEvent> eventStream, MainControllerCommonArgs commonArgs, 
            IRxVal<bool> somethingEverPurchased, ScreenController.IgnoreBackClicks ignoreBackPresses,
            AdNetworkIdentifierFields adNetIdentifierFields,
            Option<Assets.Code.Ads.GreedyGame.GreedyGamePromotion.Init> ggPromotion
        ) {
            this.screens = screens;
            this.iab = iab;
            this.rateUs = rateUs;
            this.additionalButtonsPanel = additionalButtonsPanel;
            this.offerwall = offerwall;
            this.unlockedAll = unlockedAll;
            this.analytics = analytics;
            this.ads = ads;
            this.lorvarelConfig = lorvarelConfig;
            this.gameConfigCommon = gameConfigCommon;
            this.dialogFactory = dialogFactory;
            this.noAdsDisabled = noAdsDisabled;
            this.lorvarelXPromoConfig = lorvarelXPromoConfig;
            this.coinCollectSound = coinCollectSound;
            this.eventStream = eventStream;
            this.commonArgs = commonArgs;
            this.somethingEverPurchased = somethingEverPurchased;
            this.ignoreBackPresses = ignoreBackPresses;
            this.adNetIdentifierFields = adNetIdentifierFields;
            this.ggPromotion = ggPromotion;
        }
    }

    /// <summary>
    /// Holds the arguments the shared init coroutine uses for stage reporting, backgrounds,
    /// terrain, audio, worlds and input.
    /// </summary>
    public class MainControllerCommonArgs {
        /// <summary>
        /// Brackets each of the four init stages with a start and a finish.
        /// </summary>
        public readonly StageReporting<InitStageName> stageReporting;
        public readonly DataForGameType gameData;
        /// <summary>
        /// Receives a world's background sprite and tint. Prefab backgrounds are instantiated under
        /// this renderer's parent.
        /// </summary>
        public readonly SpriteRenderer background;
        public readonly Ferr2DT_PathTerrain menuTerrain;
        /// <summary>
        /// Single audio source reused for every world's music, so a clip change replaces the
        /// playing track.
        /// </summary>
        public readonly AudioSource backgroundAudio;
        /// <summary>
        /// Its first world model is the initially selected world.
        /// </summary>
        public readonly ModelsInitPart modelsInitPart;
        public readonly Camera canvasCamera;
        public readonly com.beltelor.ObroVia.Components.MouseCursor.ControllerMouseCursor.Init controllerMouseCursor;
        public readonly IRxRef<bool> cmcInScreens;
        public readonly DataCollectionAllowed dataCollectionAllowed;
        /// <summary>
        /// Kept at scale 1 on the play screen and enlarged 1.5 times on x and y on other screens.
        /// </summary>
        public readonly Transform gyroBackground;

        public MainControllerCommonArgs(
            StageReporting<InitStageName> stageReporting,
            DataForGameType gameData, SpriteRenderer background, Ferr2DT_PathTerrain menuTerrain, AudioSource backgroundAudio,
            ModelsInitPart modelsInitPart, Camera canvasCamera, 
            com.beltelor.ObroVia.Components.MouseCursor.ControllerMouseCursor.Init controllerMouseCursor,
            IRxRef<bool> cmcInScreens, DataCollectionAllowed dataCollectionAllowed, Transform gyroBackground
        ) {
            this.stageReporting = stageReporting;
            this.gameData = gameData;
            this.background = background;
            this.menuTerrain = menuTerrain;
            this.backgroundAudio = backgroundAudio;
            this.modelsInitPart = modelsInitPart;
            this.canvasCamera = canvasCamera;
            this.controllerMouseCursor = controllerMouseCursor;
            this.cmcInScreens = cmcInScreens;
            this.dataCollectionAllowed = dataCollectionAllowed;
            this.gyroBackground = gyroBackground;
        }
    }
}

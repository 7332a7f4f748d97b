/*
 * Runs the main game start-up as a coroutine in four reported stages: ads, screens, purchases and
 * the rest. The generic controller takes factory delegates, so each game variant supplies its own
 * parts. The screens factory receives the selected world and the ads part, and the purchases
 * factory receives the screens part, which fixes the order in which the parts are created. After
 * the parts exist, it subscribes the gyro background, the world background, the terrain and the
 * music to the active screen, the selected world and the settings, then opens the start screen.
 * The Advanced, FKRs and Pony subclasses only build variant-specific pieces and call that shared
 * coroutine.
 */
using System.Collections;
using System.Linq;
using Assets.Code.Configuration;
using Assets.Code.Currency;
using Assets.Code.Daily;
using Assets.Code.GameType;
using Assets.Code.Init.LocalNotification;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Lottery;
using Assets.Code.Screens.enums;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.modules.code_events.Events;
using Code.Screens.Forwarded;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.GyroInput;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static Assets.Code.Init.LocalNotification.LocalNotificationScheduler;

namespace Assets.Code.Init {
    /// <summary>
    /// Non-generic base type with no members, from which the generic controller derives.
    /// </summary>
    public class MainController {
    }

    /// <summary>
    /// The constraints let subclasses plug in specialised part types while the shared coroutine
    /// calls only the base part members.
    /// </summary>
    public class MainController<AdsPart, ScreensPart, PurchasesPart> : MainController
        where AdsPart : AdsInitPart
        where ScreensPart : ScreensInitPart
        where PurchasesPart : PurchasesInitPart {

        /// <summary>
        /// When driven as a Unity coroutine, each yield null lets a frame pass after a stage is
        /// reported started and before its work runs. If a stage throws, its finish is never
        /// reported and the later stages never run.
        /// </summary>
        protected static IEnumerator init(
            MainControllerCommonArgs args, System.Fn<AdsPart> createAdsPart,
            CreateScreensPart createScreensPart, CreatePurchasesPart createPurchasesPart
        ) {
            // The selected world starts as the first world model, so wModels must be non-empty or
            // this indexing throws.
            var selectedWorld = RxRef.a(args.modelsInitPart.wModels[0]);

            args.stageReporting.start(InitStageName.MainInitAds);
            yield return null;
            var ads = createAdsPart();
            ads.init();
            args.stageReporting.finish(InitStageName.MainInitAds);
            
            args.stageReporting.start(InitStageName.MainInitScreens);
            yield return null;
            // The screens part gets the same selectedWorld reference that the subscriptions below
            // listen to.
            var screensPart = createScreensPart(selectedWorld, ads);
            screensPart.init(
                args.canvasCamera, args.controllerMouseCursor, args.cmcInScreens, args.dataCollectionAllowed
            );
            args.stageReporting.finish(InitStageName.MainInitScreens);

            args.stageReporting.start(InitStageName.MainInitPurchases);
            yield return null;
            // Purchases are created only after screens because their factory needs the finished
            // screens part.
            createPurchasesPart(screensPart).init();
            args.stageReporting.finish(InitStageName.MainInitPurchases);
            
            args.stageReporting.start(InitStageName.MainInitRest);
            yield return null;
            var gyroBackground = args.gyroBackground;
            // On the play screen, the gyro offset and the device gyro are switched off and the
            // background returns to its normal scale. On any other screen, the offset is switched
            // back on and the background is enlarged 1.5 times on x and y.
            screensPart.sc.active.map(s => s.screenType == ScreensEnum.Play).subscribe(play => {
                if (play) {
                    GyroOffset.instance.enabled = false;
                    Input.gyro.enabled = false;
                    gyroBackground.localScale = Vector3.one;
                }
                else {
                    GyroOffset.instance.enabled = true;
                    gyroBackground.localScale = new Vector3(1.5f, 1.5f, 1);
                }
            });

            // These two locals carry the previous world's background instance and tint
            // subscription, so each world change can tear them down before building the new one.
            var backgroundInst = F.none<GameObject>();
            var backgroundColorSub = Subscription.empty;
            selectedWorld.subscribe(w => {
                // The Option is iterated, so this destroys the previous prefab instance only when
                // one exists.
                foreach (var go in backgroundInst) Object.Destroy(go);
                backgroundInst = F.none<GameObject>();
                // Unsubscribing here stops the previous world's tint subscription from recolouring
                // the shared background after a world switch. On the first run it is the empty
                // subscription.
                backgroundColorSub.unsubscribe();
                    
                // The sprite is cleared first, so a world whose background is a prefab does not
                // leave the previous world's sprite showing.
                args.background.sprite = null;
                // The first lambda handles a sprite background and the second a prefab. The sprite
                // branch tints the shared background white on the play screen and with the world's
                // menu colour elsewhere. Its subscription is stored so the next world change can
                // cancel it.
                w.binding.backgroundEither.value.voidFold(
                    sprite => {
                        args.background.sprite = sprite;
                        backgroundColorSub = screensPart.sc.active.map(s => s.screenType == ScreensEnum.Play)
                            .subscribeWhileAlive(args.background.gameObject, play => {
                                args.background.color = play
                                    ? Color.white
                                    : w.binding.backgroundImageColorInMenu;
                            });
                    },
                    go => {
                        // The prefab is instantiated next to the shared background, with
                        // worldPositionStays false so its local transform is kept. Its screen
                        // subscription lives only while the instance does, which ends when the
                        // next world change destroys it. On every screen change it invokes the
                        // play or out-of-play event on each BackgroundBinding in the instance.
                        var bgInst = Object.Instantiate(go);
                        bgInst.transform.SetParent(args.background.transform.parent, false);
                        backgroundInst = F.some(bgInst);
                        screensPart.sc.active.map(s => s.screenType == ScreensEnum.Play)
                            .subscribeWhileAlive(bgInst, play => {
                                foreach (var binding in bgInst.GetComponentsInChildren<BackgroundBinding>()) {
                                    if (play) binding.onPlayScreen.invoke();
                                    else binding.outOfPlayScreen.invoke();
                                }
                            });
                    }
                );
            });

            // A separate subscription applies the world's terrain material and background audio on
            // each world change.
            selectedWorld.subscribe(w => {
                args.menuTerrain.TerrainMaterial = w.binding.terrain;
                var asrc = args.backgroundAudio;
                asrc.outputAudioMixerGroup = w.binding.backgroundAudioGroup;
                var currentClip = asrc.clip;
                // Falls back to the game's default background clip when the world defines none.
                var newClip = w.binding.backgroundMusic.value.getOrElse(args.gameData.backgroundAudio);
                // Only a different clip restarts playback, so switching between worlds that share
                // a track does not restart the music. A new clip is played only while music is
                // enabled.
                if (currentClip != newClip) {
                    asrc.clip = newClip;
                    if (Settings.musicEnabled.value) asrc.Play();
                }
                // The volume is reset from game data on every world change, whether or not the
                // clip changed.
                asrc.volume = args.gameData.backgroundAudioVolume;
            });
            
            // The music toggle plays or stops the shared audio source independently of world
            // changes.
            Settings.musicEnabled.subscribe(on => {
                if (on) args.backgroundAudio.Play(); 
                else args.backgroundAudio.Stop();
            });

            // The start screen is opened last, after all subscriptions to the active screen exist,
            // so they see this change.
            screensPart.sc.changeScreen(screensPart.screens.start);
            args.stageReporting.finish(InitStageName.MainInitRest);
        }

        /// <summary>
        /// Factory signatures used by init. Screens need the world reference and the ads part, and
        /// purchases need the screens part.
        /// </summary>
        public delegate ScreensPart CreateScreensPart(IRxRef<WorldModel> selectedWorld, AdsPart ads);
        public delegate PurchasesPart CreatePurchasesPart(ScreensPart screensPart);
    }


    public class MainControllerAdvanced : MainController<AdsInitPart, ScreensInitPartAdvanced, PurchasesInitPart> {
        public static IEnumerator init(
            MainControllerInitArgs args,
            AdvancedMotoGameConfig gameConfig, DataForGameTypeAdvanced gameData
        ) {
            // The Advanced variant passes no promotion, no car unlocks controller and false for
            // both flags in the screens arguments.
            return MainController<AdsInitPart, ScreensInitPartAdvanced, PurchasesInitPart>.init(
                args.commonArgs,
                () => new AdsInitPart(new AdsInitPartArgs(
                    args.offerwall, args.ads, args.analytics, args.gameConfigCommon,
                    F.none<Assets.Code.Ads.GreedyGame.GreedyGamePromotion.Init>()
                )),
                (selectedWorld, adsPart) => new ScreensInitPartAdvanced(new ScreensInitPartArgs(
                    args, gameData, selectedWorld, adsPart, gameConfig,
                    Option<CarUnlocksController>.None, false, false
                ), gameData, gameConfig),
                (screensPart) => new PurchasesInitPart(new PurchasesInitPartArgs(
                    args, gameData.gameIAPs, screensPart
                ))
            );
        }
    }


    public class MainControllerFKRs : MainController<AdsInitPartFKRs, ScreensInitPartFKR, PurchasesInitPartFKRs> {
        public static IEnumerator init(
            MainControllerInitArgs args,
            FKRsGameConfig gameConfig, DataForGameTypeFKR gameData
        ) {
            // Received notifications are logged, and they are reported to analytics only when
            // their user data is recognised as a local notification.
            var notifications = new LocalNotifications();
            notifications.receivedNotifications.subscribe(notification => {
                if (Log.isDebug) Log.rdebug($"Notification received: {notification.asString()}");
                // Don't use any data from notification because user may have just left the game and data needs
                // to be up to date.

                if (checkUserDataIsLocalNotification(notification.userData)) {
                    args.analytics.report(new AE_LocalNotificationOpened(
                        new LocalNotificationId(notification.id), System.DateTime.Now, notification.userData
                    ));
                }
            });

            // Rewarded-ad availability reads false until the ads future completes.
            var gameState = new FKRsStateModel(
                args.ads.future.map(ads => ads.rewardedAdAvailable).toRxVal(false),
                args.analytics
            );
            // Billing counts as supported only when the flattened option is Some.
            var billingSupported =
                args.iab.billingSupported.toRxVal().map(opt => opt.flatten().isSome);
            // The promise is passed into ScreensInitPartFKR, which completes it later. Until then
            // inBuyCoinsScreen reads false, so the no-ads button shows whenever billing is
            // supported and the buy-coins screen is not open.
            var inBuyCoinsScreenF = Future<IRxVal<bool>>.async(out var inBuyCoinsScreenPromise);
            var inBuyCoinsScreen = inBuyCoinsScreenF.toRxVal(false);
            var noAdsButtonVisible = billingSupported.zip(inBuyCoinsScreen).map(t => t.ua(
                (bs, ibcs) => bs && !ibcs
            ));
            
            // The coins view and the lottery button are clones of currency prefabs, parented to
            // the additional buttons panel. The daily rewards popup is parented to the screens
            // transform instead.
            var gameCoinsView = gameData.currencyModule.gameCoinsView
                .clone(null, null, args.additionalButtonsPanel)
                .init(gameState.gameCoins.rx, noAdsButtonVisible);
            var buyCoinsScreen = gameData.currencyModule.buyCoinsScreen.clone();
            var buyBoxScreen = gameData.currencyModule.buyBoxScreen.clone();
            var lotteryButton =
                gameData.currencyModule.lotteryButton.clone(null, null, args.additionalButtonsPanel);
            var buyBoxButton = new BuyBoxButton.Init(lotteryButton, gameState.gameCoins.rx,
                gameConfig.coins.lottery.boxPrice, gameState.gameFreeBoxes.rxBoxes);
            var dailyRewardsModel = gameState.dailyRewardsModel;
            var dailyRewardsPopup =
                gameData.currencyModule.dailyRewards.clone(null, null, args.screens.transform);
            var lotteryScreen = gameData.currencyModule.lotteryScreen.clone();

            var wModels = args.commonArgs.modelsInitPart.wModels;

            // Worlds are unlocked before notifications are scheduled, so only worlds still waiting
            // are scheduled.
            WorldUnlocker.unlockWorldIfNeeded(wModels);
            
            // Enabling local notifications cancels the daily-reward and world-unlock notifications
            // before rescheduling them, so toggling does not stack duplicates. Disabling cancels
            // every notification.
            Settings.localNotificationsEnabled.subscribe(on => {
                if (on) {
                    notifications.cancelNotification(LocalNotificationId.DAILY_REWARD);
                    notifications.cancelNotification(LocalNotificationId.WORLD_UNLOCK);

                    foreach (var unlockData in WorldUnlocker.needNotification(wModels)) {
                        unlockData.ua((unlockTime, unlockWorld) => {
                            scheduleUnlockWorldNotification(
                                notifications, unlockTime, unlockWorld.binding.notificationTexts,
                                Log.defaultLogger, args.analytics
                            );
                        });
                    }

                    scheduleDailyRewardNotification(
                        notifications, dailyRewardsModel.nextRewardAvailableAt,
                        dailyRewardsPopup.notificationTexts, Log.defaultLogger, args.analytics
                    );
                }
                else {
                    notifications.cancelAll();
                }
            });

            var coinIAPs = gameData.currencyModule.buyCoins;
            // Evaluated on each call. It returns true while any skin in any world is still locked.
            System.Func<bool> skinCanBeUnlocked = () => args.commonArgs.modelsInitPart.wModels.Any(worlds =>
                worlds.carsSkinModels.Any(_ => !_.isUnlocked.value));
            var carUnlocksController = new CarUnlocksController(
                gameConfig.carSelectCfg.newCarUnlockingModel,
                skinCanBeUnlocked, notifications, args.analytics
            );
            // FKR passes the car unlocks controller as Some and true for both flags. The screens
            // part also receives the lottery, buy-coins, buy-box and daily-reward screens built
            // above.
            return MainController<AdsInitPartFKRs, ScreensInitPartFKR, PurchasesInitPartFKRs>.init(
                args.commonArgs, () => new AdsInitPartFKRs(
                    new AdsInitPartArgs(
                        args.offerwall, args.ads, args.analytics, args.gameConfigCommon, args.ggPromotion
                    ), args.commonArgs.modelsInitPart.wModels, gameConfig
                ),
                (selectedWorld, ads) => new ScreensInitPartFKR(new ScreensInitPartArgs(
                    args, gameData, selectedWorld, ads, gameConfig, carUnlocksController.some(), true, true
                ), gameData, gameConfig, gameState, gameCoinsView,
                    new LotteryScreen.Init(
                        lotteryScreen, gameState.gameCoins, gameCoinsView, gameConfig.coins.lottery,
                        gameState.gameFreeBoxes, args.eventStream, selectedWorld
                    ),
                    new BuyCoinsScreen.Init(buyCoinsScreen, args.coinCollectSound, args.eventStream, args.noAdsDisabled),
                    new BuyBoxScreen.Init(buyBoxScreen, gameConfig.coins.lottery.boxPrice, args.eventStream),
                    new DailyRewards.Init(
                        dailyRewardsPopup, gameState, gameCoinsView, buyBoxButton, args.coinCollectSound,
                        args.eventStream, Option<Sounds.SoundInfo>.None
                    ),
                    inBuyCoinsScreenPromise, buyBoxButton),
                (screensPart) => new PurchasesInitPartFKRs(
                    new PurchasesInitPartArgs(args, gameData.gameIAPs, screensPart),
                    gameConfig, gameState.gameCoins, gameCoinsView, screensPart.buyCoinsScreen, coinIAPs
                )
            );
        }
    }

    /// <summary>
    /// The Pony variant builds its customise screen inside the screens factory, passes the
    /// no-game-specific config, no car unlocks and the flags true and false.
    /// </summary>
    public class MainControllerPony : MainController<AdsInitPart, ScreensInitPartPony, PurchasesInitPartPony> {
        public static IEnumerator init(MainControllerInitArgs args, DataForGameTypePony gameData) {
            return MainController<AdsInitPart, ScreensInitPartPony, PurchasesInitPartPony>.init(
                args.commonArgs,
                () => new AdsInitPart(new AdsInitPartArgs(
                    args.offerwall, args.ads, args.analytics, args.gameConfigCommon,
                    F.none<Assets.Code.Ads.GreedyGame.GreedyGamePromotion.Init>()
                )),
                (selectedWorld, adsPart) => {
                    var ponyScreen = new PonyCustomizeScreen.Init(
                        gameData.ponyScreenPrefab.clone(),
                        args.unlockedAll, args.ads.future, args.iab, args.analytics
                    );

                    return new ScreensInitPartPony(new ScreensInitPartArgs(
                        args, gameData, selectedWorld, adsPart, NoGameSpecificConfig.instance,
                        Option<CarUnlocksController>.None, true, false
                    ), ponyScreen);
                },
                (screensPart) => new PurchasesInitPartPony(new PurchasesInitPartArgs(
                    args, gameData.gameIAPs, screensPart
                ), screensPart)
            );
        }
    }
}

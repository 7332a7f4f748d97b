/*
 * Builds the game's screen set from screen components assigned in the scene. A fixed group of
 * screens is wrapped once in Init objects, and any extra screens passed in are moved under the
 * same parent. All of these are hidden and handed to a shared per-screen callback. The car select,
 * level select and level finished screens depend on the selected world. They are rebuilt from that
 * world's prefabs through a reactive mapping, which destroys the previous instance before it
 * creates the next. Init exposes the fixed screens, their combined list, filtered subsets and the
 * three world-bound reactive screens.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.Unlock;
using Assets.Code.Sounds;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using Code.Screens.Forwarded;
using JetBrains.Annotations;
using UnityEngine;
using Assets.Code.Screens.Bindings;

namespace Assets.Code.Screens {
    /// <summary>
    /// Holds the scene references to each fixed screen and to the background; Init reads them only
    /// through its backing field.
    /// </summary>
    public class ScreensBinding : MonoBehaviour {
        [UsedImplicitly, SerializeField] StartScreen start;
        [UsedImplicitly, SerializeField] WorldSelectScreen worldSelect;
        [UsedImplicitly, SerializeField] WorldUnlockScreen worldUnlock;
        [UsedImplicitly, SerializeField] NoAdsScreen noAds;
        [UsedImplicitly, SerializeField] PlayScreen play;
        [UsedImplicitly, SerializeField] LoadingScreen loading;
        [UsedImplicitly, SerializeField] ParentalGateScreen parentalGate;
        [UsedImplicitly, SerializeField] SettingsScreen settings;
        [UsedImplicitly, SerializeField] AboutScreen about;
        [UsedImplicitly, SerializeField] GameObject background;

        public class Init {
            readonly ScreensBinding backing;
            /// <summary>
            /// Applied once to each fixed or additional screen, and again to every world-bound
            /// screen each time it is rebuilt.
            /// </summary>
            readonly Act<IScreen> runOnEveryScreen;

            public StartScreen.Init start { get; private set; }
            public WorldSelectScreen.Init worldSelect { get; private set; }
            public WorldUnlockScreen.Init worldUnlock { get; private set; }
            public NoAdsScreen.Init noAds { get; private set; }
            public PlayScreen.Init play { get; private set; }
            public LoadingScreen.Init loading { get; private set; }
            public ParentalGateScreen.Init parentalGate { get; private set; }
            public SettingsScreen.Init settings { get; private set; }
            public AboutScreen.Init about { get; private set; }

            /// <summary>
            /// Holds the fixed screens followed by the additional ones; world-bound screens are not
            /// part of it.
            /// </summary>
            public readonly ImmutableList<IScreen> allScreens;
            public readonly IRxVal<CarSelectScreenBase.Init> carSelect;
            public readonly IRxVal<LevelSelectScreen.Init> levelSelect;
            public readonly IRxVal<LevelFinishedScreenBase.Init> levelFinished;
            public readonly ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens;
            public readonly ImmutableArray<ItemUnlockScreen.Init> unlockScreens;
            public GameObject background { get { return backing.background; } }

            public Init(
                ScreensBinding backing,
                IEnumerable<IScreen> additionalScreens,
                Fn<StartScreen, StartScreen.Init> startScreenInit, 
                Fn<SettingsScreen, SettingsScreen.Init> settingsScreenInit, 
                Fn<ParentalGateScreen, ParentalGateScreen.Init> parentalGateInit, 
                ImmutableArray<WorldModel> worlds,
                IRxVal<WorldModel> selectedWorld,
                LORVARELAnalytics analytics,
                IGameSpecificConfig gameConfig,
                GameConfigCommon commonConfig,
                Future<LORVARELAds> ads, 
                Act<IScreen> runOnEveryScreen, 
                com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream,
                PausePanelBinding pausePanelPrefab,
                Option<GameCoinsModel> coinsModelOpt,
                Option<SoundInfo> watchAdToGetMoreCoinsSound, 
                Camera canvasCamera,
                IRxVal<ScreenPosition> mouse,
                DataCollectionAllowed dataCollectionAllowed,
                DialogFactory dialogFactory,
                Option<CarUnlocksController> carUnlocksControllerOpt,
                Option<GreedyGamePromotion.Init> ggPromotion
            ) {
                // Start, settings and parental gate are built through caller-supplied delegates,
                // so the caller decides their dependencies; the rest are built directly here.
                this.backing = backing;
                this.runOnEveryScreen = runOnEveryScreen;
                start = startScreenInit(backing.start);
                worldSelect = new WorldSelectScreen.Init(backing.worldSelect, worlds, canvasCamera, mouse);
                worldUnlock = new WorldUnlockScreen.Init(backing.worldUnlock, ads, analytics, selectedWorld);
                noAds = new NoAdsScreen.Init(backing.noAds);
                play = new PlayScreen.Init(backing.play, pausePanelPrefab);
                settings = settingsScreenInit(backing.settings);
                parentalGate = parentalGateInit(backing.parentalGate);
                about = new AboutScreen.Init(backing.about, eventStream, dataCollectionAllowed, dialogFactory);
                loading = new LoadingScreen.Init(backing.loading);

                // This order is the order in which runOnEveryScreen later sees the fixed screens.
                var screens = new List<IScreen> {
                    start, worldSelect, worldUnlock, noAds, play, loading, parentalGate, settings, about
                };

                foreach (var additionalScreen in additionalScreens) {
                    // Passing false keeps the screen's local position, rotation and scale instead
                    // of preserving its world placement under the new parent.
                    additionalScreen.gameObject.transform.SetParent(start.gameObject.transform.parent, false);
                    // Every added screen goes to index 1, so later ones end up before earlier
                    // ones: children [A, B] become [A, X, B] after X, then [A, Y, X, B] after Y.
                    additionalScreen.gameObject.transform.SetSiblingIndex(1);
                    screens.Add(additionalScreen);
                }
                allScreens = screens.ToImmutableList();
                // The filter runs over allScreens only, so world-bound screens never appear in
                // buyWholeGameScreens or unlockScreens.
                buyWholeGameScreens = allScreens.OfType<IHasBuyWholeGameButton>().ToImmutableArray();
                if (Log.isDebug) Log.rdebug(nameof(buyWholeGameScreens) + ": " + buyWholeGameScreens.Select(a => a.screenType).mkStringEnum());
                unlockScreens = allScreens.OfType<ItemUnlockScreen.Init>().ToImmutableArray();

                // Each screen is deactivated before the callback runs, so every screen starts
                // hidden.
                foreach (var screen in allScreens) {
                    screen.gameObject.SetActive(false);
                    runOnEveryScreen(screen);
                }

                // Each world-bound screen pairs a prefab getter on the world's binding with a
                // factory that clones and initialises it for that world.
                carSelect = worldBoundedScreen(
                    selectedWorld,
                    w => w.binding.carSelectScreenPrefab,
                    (p, w) => p.createScreen(w, gameConfig, ads, analytics, carUnlocksControllerOpt, canvasCamera, mouse, ggPromotion)
                );

                levelSelect = worldBoundedScreen(
                    selectedWorld,
                    w => w.binding.levelSelectScreenPrefab,
                    (p, w) => p.createScreen(eventStream, w, canvasCamera, mouse)
                );

                levelFinished = worldBoundedScreen(
                    selectedWorld,
                    w => w.binding.finishScreenPrefab,
                    (p, w) => p.createScreen(eventStream, w, gameConfig, commonConfig, analytics, coinsModelOpt, watchAdToGetMoreCoinsSound, ads)
                );
            }

            IRxVal<Scr> worldBoundedScreen<Prefab, Scr>(
                IRxVal<WorldModel> selectedWorld,
                Fn<WorldModel, Prefab> extract,
                Fn<Prefab, WorldModel, Scr> create
            ) where Prefab : ScreenBehaviour where Scr : class, IUsableScreen {
                // The closure captures this variable, so it keeps the last created screen between
                // emissions of selectedWorld and lets the next world replace it.
                Scr currentScreen = null;
                return selectedWorld.map(world => {
                    // Tears down the previous world's screen: it is disposed only when it
                    // implements IDisposable, then its GameObject is destroyed.
                    if (currentScreen != null) {
                        foreach (var disposable in F.opt(currentScreen as IDisposable)) {
                            disposable.Dispose();
                        }
                        UnityEngine.Object.Destroy(currentScreen.gameObject);
                    }

                    // Clones the world's prefab and places it under the start screen's parent at
                    // sibling index 1, the same slot used for additional screens.
                    var prefabScreen = extract(world).clone();
                    var screenTransform = prefabScreen.gameObject.transform;
                    screenTransform.SetParent(backing.start.transform.parent, false);
                    screenTransform.SetSiblingIndex(1);

                    currentScreen = create(prefabScreen, world);
                    // Passing true also finds elements on inactive children, so parts hidden in
                    // the prefab still receive the world.
                    var worldBoundedScreenElements = currentScreen
                      .gameObject.GetComponentsInChildren<IWorldBoundedScreenElement>(true);
                    foreach (var e in worldBoundedScreenElements) e.init(world);
                    runOnEveryScreen(currentScreen);

                    // Hidden after creation, like the fixed screens, until something activates it.
                    currentScreen.gameObject.SetActive(false);
                    return currentScreen;
                });
            }
        }
    }
}

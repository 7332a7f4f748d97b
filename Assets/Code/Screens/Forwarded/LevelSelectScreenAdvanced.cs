/*
 * Extends the level-select screen so that a level-button click opens an info panel instead of
 * starting the level. Only that panel's play button pushes the level id on levelStart. A refill
 * button opens a gas refill panel, and its three buttons become refill events on the shared event
 * stream. The info and refill panels never show together, because every show call hides both first
 * and a back press closes whichever is open. The constructor adds every subscription to one
 * tracker, so Dispose must be called to release them.
 */
using System;
using AdvancedInspector;
using Assets.Code.Models;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Assets.Code.UI;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Forwarded
{
    [AdvancedInspector(true)]
    public class LevelSelectScreenAdvanced : LevelSelectScreen
    {
        #region Screen

        [SerializeField, NotNull] private LevelInfoPanelBinding levelInfoPanel;
        [SerializeField, NotNull] private GasRefillPanelBinding gasRefillPanel;
        [SerializeField, NotNull] private GameObject refillButton;
        [SerializeField, NotNull] private ControllerScrollingGameObject controllerScrolling;

        public override LevelSelectScreen.Init createScreen(com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, WorldModel world, Camera canvasCamera, IRxVal<ScreenPosition> mouse)
        {
            return new Init(this, eventStream, world, canvasCamera, mouse);
        }

        /// <summary>
        /// Hides the base Init by name. createScreen returns it typed as LevelSelectScreen.Init,
        /// and because levelStart is an override, callers still get the play-button stream.
        /// </summary>
        public new class Init : LevelSelectScreen.Init, IDisposable
        {
            private readonly LevelSelectScreenAdvanced backing;
            private readonly WorldModel world;
            public override Observable<LevelId> levelStart => advancedPlayClick;
            private readonly Subject<LevelId> advancedPlayClick = new Subject<LevelId>();
            private readonly DisposableTracker tracker = new DisposableTracker();

            private LevelInfoPanelBinding levelInfoPanel => backing.levelInfoPanel;
            private GasRefillPanelBinding gasRefillPanel => backing.gasRefillPanel;
            /// <summary>
            /// Set only by showLevelInfoPanel. The play button pushes whatever value this holds at
            /// click time.
            /// </summary>
            private LevelId selectedLevelId;
            private readonly ControllerScrollingGameObject.Init controllerScrolling;

            public Init
            (
                LevelSelectScreenAdvanced backing, com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, WorldModel world, Camera canvasCamera,
                IRxVal<ScreenPosition> mouse
            ) : base(backing)
            {
                this.backing = backing;
                this.world = world;

                // Built with no custom scroll rect and tracked, so disposing the screen also
                // disposes the scrolling controller.
                controllerScrolling = new ControllerScrollingGameObject.Init(
                    backing.controllerScrolling, canvasCamera, mouse, Option<CustomScrollRect>.None
                );
                tracker.track(controllerScrolling);
                // Panels start hidden before any button is wired.
                hidePanels();
                // Both panels are hidden before the id is pushed, so listeners that react to the
                // start see no panel open.
                tracker.track(levelInfoPanel.playButton.uiClick().subscribe(_ =>
                {
                    hidePanels();
                    advancedPlayClick.push(selectedLevelId);
                }));
                tracker.track(backing.levelSelectPanel.levelButtonClick.subscribe(levelId =>
                {
                    // A level the world reports as not playable gets neither a panel nor a start.
                    if (world.canPlayLevel(levelId))
                        showLevelInfoPanel(levelId);
                }));
                // Either panel's close button hides both panels.
                tracker.track(
                    ObservableOps.join(
                        levelInfoPanel.closeButton.uiClick(),
                        gasRefillPanel.closeButton.uiClick()
                    ).subscribe(_ => hidePanels())
                );
                // The three refill buttons are merged into one stream of modes. Each click
                // produces exactly one ScreenEventRefillClicked, tagged with this screen's
                // analytics name.
                tracker.track(ObservableOps.joinAll(new[]
                {
                    gasRefillPanel.freeRefill.uiClick().map(_ => ScreenEventRefillClicked.Mode.Free),
                    gasRefillPanel.buyRefill.uiClick().map(_ => ScreenEventRefillClicked.Mode.Buy),
                    gasRefillPanel.watchVideo.uiClick().map(_ => ScreenEventRefillClicked.Mode.WatchAd)
                }).subscribe(mode => eventStream.push(new ScreenEventRefillClicked(mode, this.analyticsScreenName()))));

                tracker.track(backing.refillButton.uiClick().subscribe(_ => showRefillPanel()));
            }

            /// <summary>
            /// Each activation resets to no open panel and turns controller scrolling back on,
            /// since disable switches it off.
            /// </summary>
            public override void onBecomeActive()
            {
                base.onBecomeActive();
                hidePanels();
                controllerScrolling.setEnabled(true);
            }

            public override void disable()
            {
                // Scrolling is switched off before the base screen is disabled.
                controllerScrolling.setEnabled(false);
                base.disable();
            }

            /// <summary>
            /// Returns true when an open panel was just closed, which consumes the back press.
            /// Returns false when nothing was open, so the caller handles back.
            /// </summary>
            public override bool handleBack()
            {
                if (levelInfoPanel.gameObject.activeSelf || gasRefillPanel.gameObject.activeSelf)
                {
                    hidePanels();
                    return true;
                }
                return false;
            }

            private void hidePanels()
            {
                levelInfoPanel.gameObject.SetActive(false);
                hideRefillPanel();
            }

            /// <summary>
            /// For example, clicking a level while the refill panel is open hides both panels,
            /// stores that id, and then shows the info panel filled from world.
            /// </summary>
            public void showLevelInfoPanel(LevelId levelId)
            {
                hidePanels();
                selectedLevelId = levelId;
                levelInfoPanel.gameObject.SetActive(true);
                levelInfoPanel.setLevel(levelId, world);
            }

            public void showRefillPanel()
            {
                hidePanels();
                gasRefillPanel.show();
            }

            public void hideRefillPanel()
            {
                gasRefillPanel.hide();
            }

            /// <summary>
            /// Releases every button subscription and the scrolling controller that the constructor
            /// tracked.
            /// </summary>
            public void Dispose() { tracker.Dispose(); }
        }

        #endregion
    }
}

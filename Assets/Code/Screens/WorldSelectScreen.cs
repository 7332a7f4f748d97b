/*
 * Runs the world selection screen. Init clones the template button once per world into the grid,
 * pushes the matching world to a subject when a button is clicked, and refreshes the buttons from
 * the world models on each activation. Controller scrolling is on only while the screen is active
 * and the scroll rect reports its content fits horizontally. The scrolling binding and its
 * subscription are held by a tracker that Dispose releases.
 */
using System.Collections.Immutable;
using Assets.Code.Models;
using Assets.Code.Screens.Unlock;
using Assets.Code.UI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using System;
using System.Collections.Generic;


namespace Assets.Code.Screens
{
    public class WorldSelectScreen : ScreenBehaviour
    {
        [SerializeField, NotNull] GameObject grid = null;
        [SerializeField, NotNull] WorldButton button = null;
        /// <summary>
        /// disableNoAds hides each of these; the empty default means nothing is hidden.
        /// </summary>
        [SerializeField, NotNull] GameObject[] noAdsObjectsToDisable = new GameObject[0];
        [SerializeField, NotNull] UIClickForwarder buyAll = null;
        [SerializeField, NotNull] ControllerScrollingGameObject controllerScrolling = null;
        [SerializeField, NotNull] CustomScrollRect customScrollRect = null;
        public class Init : DefaultScreen,  IHasBuyWholeGameButton, IDisposable
        {
            public readonly WorldSelectScreen backing;
            private readonly ImmutableArray<WorldModel> worlds;

            public UIClickForwarder buyAllContent => backing.buyAll;
            /// <summary>
            /// Always false, so callers are told the buy-all button has no price.
            /// </summary>
            public bool buyAllContentHasPrice => false;

            /// <summary>
            /// Kept in the same order as worlds, which updateComponentState depends on when it
            /// pairs buttons[i] with worlds[i].
            /// </summary>
            readonly List<WorldButton> buttons = new List<WorldButton>();
            readonly Subject<WorldModel> _worldClick = new Subject<WorldModel>();
            public Observable<WorldModel> worldClick => _worldClick;
            protected readonly DisposableTracker tracker = new DisposableTracker();
            public void Dispose() => tracker.Dispose();
            readonly IRxRef<bool> controllerScrollingEnabled = RxRef.a(false);
            
            
            public Init(
                WorldSelectScreen backing, ImmutableArray<WorldModel> worlds,
                Camera canvasCamera, IRxVal<ScreenPosition> mouse) : base(enums.ScreensEnum.WorldSelect)
            {
                this.backing = backing;
                this.worlds = worlds;

                {
                    var controllerScrolling = new ControllerScrollingGameObject.Init(
                        backing.controllerScrolling, canvasCamera, mouse, backing.customScrollRect.some());
                    // Re-evaluated whenever either value changes; scrolling is enabled only when
                    // both are true.
                    var sub = 
                        controllerScrollingEnabled.zip(backing.customScrollRect.contentFitsHorizontal)
                            .subscribe(t => controllerScrolling.setEnabled(t._1 && t._2));
                    tracker.track(controllerScrolling);
                    tracker.track(sub);
                }

                // Create button instances
                for (int i = 0; i < worlds.Length; i++)
                {
                    WorldButton b = UnityEngine.Object.Instantiate(backing.button);
                    b.transform.SetParent(backing.grid.transform, false);
                    b.gameObject.SetActive(true);

                    // Copies the loop index so each click handler keeps its own world; capturing i
                    // directly would share one variable that ends at worlds.Length.
                    int number = i;
                    b.onClick.subscribe(_ => _worldClick.push(worlds[number]));
                    // Labels are 1-based: world index 0 shows 1.
                    b.setIndex(i + 1);
                    buttons.Add(b);
                }
                // The template is hidden only after cloning, and the clones were activated
                // explicitly, so they stay visible.
                backing.button.gameObject.SetActive(false);

                updateComponentState();
            }

            /// <summary>
            /// Refreshes the buttons before scrolling is re-enabled, so model changes made while
            /// the screen was hidden are shown.
            /// </summary>
            public override void onBecomeActive() {
                base.onBecomeActive();
                updateComponentState();
                controllerScrollingEnabled.value = true;
            }

            public override void disable() {
                controllerScrollingEnabled.value = false;
                base.disable();
            }

            /// <summary>
            /// Re-activates every button and passes its world again; buttons and worlds share
            /// indices because the constructor made one button per world.
            /// </summary>
            public void updateComponentState()
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    WorldButton button = buttons[i];
                    button.gameObject.SetActive(true);
                    button.setWorld(worlds[i]);
                }
            }

            public void disableNoAds() {
                foreach (var obj in backing.noAdsObjectsToDisable) obj.SetActive(false);
            }

            public override GameObject gameObject => backing.gameObject;
        }
    }
}

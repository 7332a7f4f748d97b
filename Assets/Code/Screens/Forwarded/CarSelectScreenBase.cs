/*
 * Runs the car-selection screen, pairing a carousel with a controller-scrolling component and
 * leaving the concrete screen to subclasses through the abstract `createScreen` factory. The
 * nested `Init` turns left and right controller triggers into carousel page turns. It switches
 * controller scrolling on only while the screen is active and `pageCount` is above 1, which it
 * computes from two reactive refs. Subclasses can push clicked cars into `_carClick` and set
 * `pageCount`. Disposing `Init` releases the scrolling component and the subscription through the
 * shared `tracker`.
 */
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.enums;
using Assets.Code.UI;
using Code.Screens.Forwarded;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens.Forwarded {
    public abstract class CarSelectScreenBase : ScreenBehaviour {
        [SerializeField, NotNull] private Carousel carousel;
        [SerializeField, NotNull] private ControllerScrolling controllerScrolling;

        public abstract Init createScreen(
            WorldModel world, IGameSpecificConfig config, Future<LORVARELAds> adsF,
            LORVARELAnalytics analytics, Option<CarUnlocksController> carUnlocksControllerOpt,
            Camera canvasCamera, IRxVal<ScreenPosition> mouse,
            Option<GreedyGamePromotion.Init> ggPromotion
        );

        public abstract class Init : DefaultScreen, IUsableScreen, System.IDisposable {
            public void Dispose() => tracker.Dispose();

            public IObservable<CarsSkinModel> carClick => _carClick;

            protected readonly DisposableTracker tracker = new DisposableTracker();
            protected readonly Subject<CarsSkinModel> _carClick = new Subject<CarsSkinModel>();
            /// <summary>
            /// Starts at 1, so controller scrolling stays off until a subclass reports more than
            /// one page.
            /// </summary>
            protected readonly IRxRef<int> pageCount = RxRef.a(1);
            /// <summary>
            /// Starts false; `onBecomeActive` sets it to true and `disable` sets it back to false.
            /// </summary>
            private readonly IRxRef<bool> enabled = RxRef.a(false);

            protected Carousel carousel => backing.carousel;
            protected CarSelectScreenBase backing;

            protected Init(CarSelectScreenBase backing, Camera canvasCamera, IRxVal<ScreenPosition> mouse) : base(ScreensEnum.CarSelect) {
                this.backing = backing;
                var controllerScrolling = new ControllerScrolling.Init(backing.controllerScrolling, canvasCamera, mouse,
                    (trigger, amount) => {
                        // Triggers that arrive while the carousel is still animating are dropped,
                        // so repeated input cannot stack page turns mid-move; `amount` is ignored.
                        if (carousel.isMoving) return;

                        if (trigger == InputController.Trigger.Left) carousel.prevPage();
                        else if (trigger == InputController.Trigger.Right) carousel.nextPage();
                    }
                );
                // Scrolling is enabled only when the screen is active and there are at least two
                // pages; for example, an active screen with `pageCount` 1 keeps it off.
                var subscription = enabled.zip(pageCount).subscribe(t =>
                    controllerScrolling.setEnabled(t._1 && t._2 > 1)
                );
                // Both are tracked so that `Dispose` tears them down together.
                tracker.track(controllerScrolling);
                tracker.track(subscription);
            }

            public override void onBecomeActive() {
                base.onBecomeActive();
                enabled.value = true;
            }

            public override void disable() {
                enabled.value = false;
                base.disable();
            }
        }
    }
}

/*
 * Drives the basic level-finished screen. Unity's `Update` on the behaviour raises `onUpdate`, and
 * `Init` subscribes to it to step `LinearTweenData` counters. Each counter moves an int ref one
 * unit at a time toward a target. `prepareForShowing` resets the stars, texts, background and
 * timer. `Init` then offers `Future`-returning steps (stars, background in and out, timer
 * count-up) that subclasses can chain through `workflow`. The timer ref is bound to `timeText`, so
 * every counter step refreshes the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.Code.Screens.Forwarded {
    public abstract class LevelFinishedScreen : LevelFinishedScreenBase, IMB_Update {
        /// <summary>
        /// Moves `currentValue` by ±1 every `rate` seconds, where `rate` is the duration divided by
        /// the distance, so the whole count takes about `duration` regardless of how far it goes.
        /// </summary>
        public class LinearTweenData {
            public readonly Duration duration;
            private readonly int target;
            private readonly float rate;
            private readonly IRxRef<int> currentValue;
            private readonly Option<Action> done;
            private float delta;

            public LinearTweenData(IRxRef<int> currentValue, int target, Duration duration, Action done = null) {
                this.currentValue = currentValue;
                this.target = target;
                this.done = F.opt(done);
                this.duration = duration;
                delta = 0;
                // Example: counting from 0 to 33 over 0.33 s gives a rate of 0.01 s per unit. If
                // the value already equals the target, the rate is never used, because `update`
                // returns at once.
                rate = duration.seconds / Mathf.Abs(currentValue.value - target);
            }

            public LinearTweenData(IRxRef<int> currentValue, int target, Action done = null) : this(currentValue, target, 2.seconds(), done) {}

            /// Returns true when done.
            public bool update() {
                // `done` runs on the first call that finds the target reached, so it fires one
                // frame after the last step. Callers must drop the entry once this returns true,
                // or `done` would run again on later calls.
                if (currentValue.value == target) {
                    foreach (var _ in done) _();
                    return true;
                }

                delta += Time.deltaTime;
                // Catches up several steps in one long frame, and carries any leftover time into
                // the next frame. Example: with a 0.01 s rate, a 0.025 s frame takes two steps and
                // keeps 0.005 s.
                while (delta > rate) {
                    // Stops at the target so a large frame delta cannot overshoot it.
                    if (currentValue.value == target) break;

                    currentValue.value += Math.Sign(target - currentValue.value);
                    delta -= rate;
                }
                return false;
            }
        }

        [SerializeField, NotNull] private Text timeText;
        [SerializeField, NotNull] private GameObject starsGO;
        [SerializeField, NotNull] private DOTweenAnimation backgroundDoTween;
        [SerializeField, NotNull] private DOTweenAnimation[] stars;
        [SerializeField, NotNull] private ParticleSystem[] starsParticles;
        [SerializeField, NotNull] private Text failedText;
        [SerializeField, NotNull] private Text completeText;
        [SerializeField, NotNull] private Text levelNumber;

        /// <summary>
        /// Raised from Unity's `Update` on every frame the behaviour is enabled.
        /// </summary>
        private event Action onUpdate;

        public void Update() {
            onUpdate?.Invoke();
        }

        public abstract class Init : LevelFinishedScreenBase.Init {
            private readonly LevelFinishedScreen backing;
            private readonly WorldBinding world;

            /// <summary>
            /// Counters still in progress; `onUpdate` removes each one on the frame its `update`
            /// reports done.
            /// </summary>
            protected readonly List<LinearTweenData> numbers;

            public override bool backButtonEnabled(GameFlavor flavor) => false;

            /// <summary>
            /// Defaults to an already completed future; subclasses replace it with their own chain
            /// of steps.
            /// </summary>
            protected Func<Future<Unit>> workflow = () => Future.successful(F.unit);
            private readonly IRxRef<int> timeCurrent = RxRef.a(0);

            protected Init(
                LevelFinishedScreen backing, com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, WorldBinding world,
                Future<LORVARELAds> adsF
            ) : base(backing, eventStream, adsF) {
                this.backing = backing;
                this.world = world;
                numbers = new List<LinearTweenData>();
                // Keeps `timeText` in sync with every value the timer counter passes through.
                timeCurrent.subscribe(v => backing.timeText.text = v.ToString());
                backing.onUpdate += onUpdate;
            }

            protected Future<Unit> showStars() {
                // With no star tweens there is nothing to wait for, so the future completes
                // immediately.
                if (backing.stars.Length == 0) return Future.successful(F.unit);

                // The wait is measured from the last star only. Example: a duration of 0.6 s and a
                // delay of 1 s give a 2.1 s wait.
                var last = backing.stars.Last();
                // Give half a second for stars to explode
                var starsWaitTime = last.duration + last.delay + .5f;

                backing.starsGO.SetActive(true);
                foreach (var tween in backing.stars) {
                    // `true` includes each tween's delay, so the stars keep their configured
                    // stagger.
                    tween.DORestart(true);
                }
                foreach (var ps in backing.starsParticles) {
                    ps.Play();
                }
                return Future.delay(Duration.fromSeconds(starsWaitTime), F.unit);
            }

            public override void prepareForShowing(LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience) {
                base.prepareForShowing(levelId, data, advancedResult, firstPlayExperience);
                backing.starsGO.SetActive(false);
                backing.failedText.gameObject.SetActive(!data.won);
                backing.completeText.gameObject.SetActive(data.won);
                backing.backgroundDoTween.gameObject.SetActive(false);
                timeCurrent.value = 0;
                // Shows the value plus one as at least two digits, so a value of 4 shows "05".
                backing.levelNumber.text = $"{levelId.value + 1:00}";
            }

            protected virtual Future<Unit> showCompleteScreen() {
                backing.backgroundDoTween.gameObject.SetActive(true);
                // Replays without the delay; the returned future completes after the tween's
                // duration.
                backing.backgroundDoTween.DORestart(false);
                return Future.delay(Duration.fromSeconds(backing.backgroundDoTween.duration), F.unit);
            }

            protected virtual Future<Unit> showFailedScreen() => showCompleteScreen();

            protected Future<Unit> hideBackground() {
                // Plays the background tween in reverse, and deactivates the object once the same
                // duration has passed.
                backing.backgroundDoTween.DOPlayBackwards();
                return Future.delay(Duration.fromSeconds(backing.backgroundDoTween.duration), () => {
                    backing.backgroundDoTween.gameObject.SetActive(false);
                    return F.unit;
                });
            }

            protected Future<Unit> changeStarsState(bool enabled) {
                backing.starsGO.SetActive(enabled);
                return Future.successful(Unit.instance);
            }

            protected virtual Future<Unit> refreshTimers(LevelCompletedData data) {
                Promise<Unit> promise;
                // The promise is completed by the counter's `done` callback, so the returned
                // future resolves only after the label has reached the final time and `onUpdate`
                // has run once more.
                var future = Future<Unit>.async(out promise);
                // Clearing first discards any running counters, so their `done` callbacks never
                // fire.
                numbers.Clear();
                timeCurrent.value = 0;
                // The target is the floored time, so 47.8 s counts 0 to 47 in about 7 ms per unit.
                // A time below 1 s completes on the next update.
                numbers.Add(new LinearTweenData(timeCurrent, Mathf.FloorToInt(data.time), 330.millis(), () => promise.complete(Unit.instance)));
                return future;
            }

            protected virtual void onUpdate() {
                if (numbers.nonEmpty())
                    numbers.RemoveAll(time => time.update());
            }

            /// <summary>
            /// Back presses are consumed here and do nothing else, which matches
            /// `backButtonEnabled` returning false.
            /// </summary>
            public override bool handleBack() => true;
        }

        protected LevelFinishedScreen() {}
    }
}

/*
 * Shows the advanced level result: star states, achievement checkmarks, the run time against the
 * best time, and a new-record badge. `prepareForShowing` schedules every animation on one shared
 * timeline, kept in `starDelay` slots of 0.4 s. Each newly earned star takes the next slot. The
 * record badge takes the following slot plus 1 s. On a win, the interstitial and buttons step runs
 * after the last used slot plus 1.5 s; on a loss it runs immediately.
 */
using System;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Assets.Code.Sounds;
using cakeslice;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Outline = cakeslice.Outline;
using Vector3 = UnityEngine.Vector3;

namespace Assets.Code.Screens.Forwarded {
    public class LevelFinishedScreenAdvanced : LevelFinishedScreenBase {
        [SerializeField] private StarWithParticlesBinding star1;
        [SerializeField] private StarWithParticlesBinding star2;
        [SerializeField] private StarWithParticlesBinding star3;
        [SerializeField] private StarWithParticlesBinding specialStar;
        [SerializeField] private AchievementInfoEndLevelBinding achievement1;
        [SerializeField] private AchievementInfoEndLevelBinding achievement2;
        [SerializeField] private AchievementInfoEndLevelBinding achievement3;
        [SerializeField] private Text timeText;
        [SerializeField] private Text bestTime;
        [SerializeField] private Text levelLabel;
        [SerializeField] private Text levelFailed;
        [SerializeField] private Image newRecord;

        public override LevelFinishedScreenBase.Init createScreen(
            com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, WorldModel world, IGameSpecificConfig config,
            GameConfigCommon commonConfig, LORVARELAnalytics analytics, Option<GameCoinsModel> coinsModelOpt,
            Option<SoundInfo> watchAdToGetMoreCoinsSound, Future<LORVARELAds> adsF
        ) => new Init(this, eventStream, world, adsF);

        public class Init : LevelFinishedScreenBase.Init {
            private const float DELAY_BETWEEN_STARS = .4f;
            private const float DELAY_AFTER_LAST_STAR = 1.5f;
            private const float NEW_RECORD_DELAY = 1f;
            private readonly LevelFinishedScreenAdvanced backing;
            private readonly WorldModel world;
            /// <summary>
            /// Built once, paused and not auto-killed, so `Restart` can replay it on every showing.
            /// </summary>
            private readonly Sequence newRecordTween;

            /// <summary>
            /// Index of the next free 0.4 s slot on the animation timeline; it is set to 1 each
            /// time an advanced result is present.
            /// </summary>
            private int starDelay;

            public Init(
                LevelFinishedScreenAdvanced backing, com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, WorldModel world,
                Future<LORVARELAds> adsF
            ) : base(backing, eventStream, adsF) {
                this.backing = backing;
                this.world = world;

                backing.achievement3.text.text = "Perfect Run";
                var newRecord = backing.newRecord;
                newRecordTween = DOTween.Sequence().Pause().SetAutoKill(false);
                newRecordTween.AppendCallback(() => newRecord.gameObject.SetActive(true));
                // Both tweens are inserted at time 0, so the badge shrinks from 5× to normal size
                // while fading in from transparent over the same 0.4 s.
                newRecordTween.Insert(0, newRecord.transform.DOScale(1, DELAY_BETWEEN_STARS).ChangeStartValue(Vector3.one * 5).SetEase(Ease.InQuint));
                newRecordTween.Insert(0, newRecord.DOFade(1, DELAY_BETWEEN_STARS).ChangeStartValue(new Color(0, 0, 0, 0)).SetEase(Ease.Linear));
            }

            protected override ScreenEvent onHomeClicked => ScreenEventHomeClicked.instance;

            public override void prepareForShowing(LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience) {
                base.prepareForShowing(levelId, data, advancedResult, firstPlayExperience);

                // `advancedResult` is an option, so this body runs once when a result is present
                // and is skipped otherwise.
                foreach (var result in advancedResult) {
                    // Slot 0 is left unused, so the first newly earned star animates after 0.4 s.
                    starDelay = 1;
                    doStarStuff(result.star1, backing.star1);
                    doStarStuff(result.star2, backing.star2);
                    doStarStuff(result.star3, backing.star3);
                    doStarStuff(result.specialStar, backing.specialStar);
                    var achievements = world.binding.getAchievements(levelId);
                    backing.achievement1.text.text = achievements.achievement1.description();
                    backing.achievement2.text.text = achievements.achievement2.description();
                    // Each achievement row is ticked according to a different star: row 1 by star
                    // 2, row 2 by star 3, row 3 by the special star.
                    setCheckmarks(backing.achievement1, result.star2);
                    setCheckmarks(backing.achievement2, result.star3);
                    setCheckmarks(backing.achievement3, result.specialStar);
                    backing.achievement1.setIconAchievement(achievements.achievement1.type);
                    backing.achievement2.setIconAchievement(achievements.achievement2.type);
                    backing.achievement3.setIconPerfect();
                    backing.timeText.text = timeFormat(data.time, true);
                    backing.bestTime.text = "BEST " + timeFormat(world.bestTime(levelId), true);
                    backing.newRecord.gameObject.SetActive(false);

                    if (result.newRecord) {
                        // Example: two newly earned stars move `starDelay` from 1 to 3, so the
                        // badge appears at 3×0.4+1 = 2.2 s and `starDelay` becomes 4; a win then
                        // continues at 4×0.4+1.5 = 3.1 s.
                        ASync.WithDelay(starDelay * DELAY_BETWEEN_STARS + NEW_RECORD_DELAY, () => newRecordTween.Restart(true));
                        starDelay++;
                    }
                }

                var numberLevelId = (LevelNumber) levelId;
                // The level number is shown exactly as produced by the cast, with no offset added.
                backing.levelLabel.text = $"Level {numberLevelId.value}";
                backing.levelFailed.text = $"Level {numberLevelId.value} Failed";

                if (data.won)
                    ASync.WithDelay(
                        (starDelay * DELAY_BETWEEN_STARS) + DELAY_AFTER_LAST_STAR,
                        () => showInterstitialAndButtonsAndRateUs()
                    );
                else {
                    showInterstitialAndButtonsAndRateUs();
                }
            }

            /// <summary>
            /// `GOT_NOW` shows the active check and `GOT_BEFORE` shows the previous-check mark; any
            /// other state hides both.
            /// </summary>
            private static void setCheckmarks(AchievementInfoEndLevelBinding view, AdvancedLevelResult.StarState starState) {
                view.checkActive.SetActive(starState == AdvancedLevelResult.StarState.GOT_NOW);
                view.checkGotPreviously.SetActive(starState == AdvancedLevelResult.StarState.GOT_BEFORE);
            }

            public static string timeFormat(float floatTime, bool milliseconds) {
                // Works in tenths of a second: 125.37 rounds to 1254, which becomes 2 min, 05 s
                // and .4, giving "2:05.4". The optional fraction is a single tenths digit.
                var time = Mathf.RoundToInt(floatTime * 10);
                var millis = milliseconds ? $".{time % 10:D1}" : "";
                var minutes = time/10/60;
                var seconds = time/10%60;
                return $"{minutes}:{seconds:D2}{millis}";
            }

            private void doStarStuff(AdvancedLevelResult.StarState starState, StarWithParticlesBinding go) {
                // Stars earned before appear immediately; a newly earned star starts hidden and
                // appears only through its delayed animation; other stars stay hidden.
                go.setActive(starState == AdvancedLevelResult.StarState.GOT_BEFORE);

                if (starState == AdvancedLevelResult.StarState.GOT_NOW) {
                    // Postfix increment: this star uses the current slot, and the next star gets
                    // the following one.
                    ASync.WithDelay(starDelay++ * DELAY_BETWEEN_STARS, go.animate);
                }
            }
        }
    }
}

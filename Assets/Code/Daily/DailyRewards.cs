/*
 * Runs the daily-reward screen. It builds a row of five day cards starting at the player's streak,
 * then plays an intro that pops in the current day's checkmark and the collect button. On collect
 * or back it credits coin or box rewards to the model and moves the current card to the middle.
 * Coins or boxes then fly to their counters, and the card finally scales away. The inner Init
 * holds the runtime state, while the MonoBehaviour supplies tween tuning and forwards Update to
 * Init's timer list. updateForChangeScreen rebuilds the cards and arranges the switch to the next
 * screen once the outro ends.
 */
using System.Collections.Generic;
using AdvancedInspector;
using Assets.Code.Currency;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using DG.Tweening;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Daily {
  public class DailyRewards : ScreenBehaviour, IMB_Update {
    /// <summary>
    /// Inspector group labels for the tween tuning fields below.
    /// </summary>
    private const string GROUP_SCALE_DOWN = "Scale Down";
    private const string GROUP_MOVE_DAY_TO_CENTER = "Move Current Day to Center";
    private const string GROUP_OUTRO_CURRENT_DAY_SCALE_DOWN = "Outro - current day scale down";

    [SerializeField] private DailyRewardBinding bindings;
    [SerializeField] private Transform horizontalLine;

    [SerializeField] private UIClickForwarder collect;

    [SerializeField] private SinusoidScale collectSinusoidScale;

    [SerializeField,
     NotNull] private NotificationTextsLists localNotificationTexts;

    /// <summary>
    /// Number of day cards built, and the index of the middle card that the current day slides onto
    /// before rewards fly out.
    /// </summary>
    private const int SHOWN_DAYS = 5;
    private const int MID_DAY_INDEX = 2;

    /// <summary>
    /// Each read picks a random title and text, and falls back to these strings if either list is
    /// empty.
    /// </summary>
    public NotificationTexts notificationTexts =>
      localNotificationTexts.randomLocalNotificationText("You've got a gift!", "Click on me and claim it now.");

    /// <summary>
    /// Init subscribes here so Unity's per-frame Update advances its timers.
    /// </summary>
    private event System.Action onUpdate;

    public void Update() { onUpdate?.Invoke(); }

    /// <summary>
    /// Duration and easing for shrinking the whole panel to zero when a reward is claimed.
    /// </summary>
    [SerializeField, Group(GROUP_SCALE_DOWN)] private float scaleDownDuration = 0.25f;
    [SerializeField, Group(GROUP_SCALE_DOWN)] private Ease scaleDownEase = Ease.InCubic;

    /// <summary>
    /// Duration and easing for the final scale-down of the current day card before it is destroyed.
    /// </summary>
    [SerializeField, Group(GROUP_OUTRO_CURRENT_DAY_SCALE_DOWN)]
    private float outroCurrentDayScaleDownDuration = 0.25f;
    [SerializeField, Group(GROUP_OUTRO_CURRENT_DAY_SCALE_DOWN)]
    private Ease outroCurrentDayScaleDownEase = Ease.Linear;
    /// <summary>
    /// Tween for sliding the current day card onto the middle card's position.
    /// </summary>
    [SerializeField, Group(GROUP_MOVE_DAY_TO_CENTER)] private float moveDayToCenterDuration = 0.5f;
    [SerializeField, Group(GROUP_MOVE_DAY_TO_CENTER)] private Ease moveDayToCenterEase = Ease.InOutBounce;

    public class Init : DefaultScreen, IUsableScreen {
      /// <summary>
      /// handleBack pushes this, so back acts as the collect button.
      /// </summary>
      private readonly Subject<Unit> backButtonClicked = new Subject<Unit>();

      private readonly List<DailyRewardBinding> days = new List<DailyRewardBinding>();
      private readonly DailyRewards backing;
      private readonly FKRsStateModel gameModel;
      private readonly GameCoinsView gameCoinsView;
      private readonly BuyBoxButton.Init buyBoxButton;
      /// <summary>
      /// Active count-up timers, advanced every frame and removed once they finish.
      /// </summary>
      private readonly List<TimerData> numbers = new List<TimerData>();
      private readonly IObserver<ScreenEvent> eventStream;
      private readonly Vector3 originalTransformScale;
      /// <summary>
      /// Fires when the current card's outro scale-down completes.
      /// </summary>
      private readonly Subject<Unit> outroComplete = new Subject<Unit>();
      private readonly Option<SoundInfo> getBackForMoreCoinsSound;
      private Audio coinCollectAudio;

      private DailyRewardsModel dailyRewardsModel => gameModel.dailyRewardsModel;
      private GameCoinsModel gameCoinsModel => gameModel.gameCoins;
      private GameFreeBoxesModel gameFreeBoxesModel => gameModel.gameFreeBoxes;

      public override bool recordInHistory => false;
      public override bool backButtonEnabled(GameFlavor flavor) => false;

      public Init(
        DailyRewards backing, 
        FKRsStateModel gameModel,
        GameCoinsView gameCoinsView,
        BuyBoxButton.Init buyBoxButton, 
        Audio coinCollectAudio,
        IObserver<ScreenEvent> eventStream,
        Option<SoundInfo> getBackForMoreCoinsSound
      ) : base(ScreensEnum.DailyReward) {
        this.backing = backing;
        this.gameModel = gameModel;
        this.gameCoinsView = gameCoinsView;
        this.buyBoxButton = buyBoxButton;
        this.coinCollectAudio = coinCollectAudio;
        this.eventStream = eventStream;
        this.getBackForMoreCoinsSound = getBackForMoreCoinsSound;

        // The collect button's pulsing stays off until play has scaled the button in.
        backing.collectSinusoidScale.enabled = false;

        // Stored so reinit can undo the zero scale left by a previous claim.
        originalTransformScale = backing.transform.localScale;

        backing.onUpdate += onUpdate;
      }
        
      public override GameObject gameObject => backing.gameObject;

      /// <summary>
      /// Rebuilds the cards, then waits for one outro completion to unblock screen events and
      /// request the change to nextScreen.
      /// </summary>
      public Init updateForChangeScreen(IUsableScreen nextScreen) {
        reinit();
        outroComplete.subscribeForOneEvent(_ => {
          _blockScreenEvents.value = false;
          eventStream.push(new ScreenEventChangeToScreen(nextScreen));
        });
        return this;
      }

      public override void onBecomeActive() {
        base.onBecomeActive();
        play();
      }

      /// <summary>
      /// Destroys previous cards, skipping ones already destroyed such as the card removed by
      /// outro. It then clears timers and restores the panel scale before cloning new cards.
      /// </summary>
      public void reinit() {
        days.ForEach(d => { if (d) Destroy(d.gameObject); });
        days.Clear();
        numbers.Clear();

        backing.transform.localScale = originalTransformScale;

        // With a non-negative streak of 3, dayOffset runs 3 to 7, so the cards read Day 4 to Day
        // 8. Only index 0 equals the streak and becomes the current day, and no card's offset is
        // below the streak, so no checkmark is set here.
        var currentDays = dailyRewardsModel.streakLength;
        var coinTierIndex = System.Math.Max((int) currentDays, 0);
        // c advances once per coin reward, so successive coin days light successive tier icons
        // starting from the streak, while box tiers count from zero.
        var c = coinTierIndex;
        var boxTierIndex = 0;

        for (var index = 0; index < SHOWN_DAYS; index++) {
          var clone = backing.bindings.clone(null, null, backing.horizontalLine);
          days.Add(clone);

          var dayOffset = index + coinTierIndex;
          var day = dayOffset + 1;
          clone.gameObject.SetActive(true);
          clone.dayText.text = $"Day {day}";

          var rewardConfig = dailyRewardsModel.getDailyRewardByDay(day);
          clone.checkmark.SetActive(currentDays > dayOffset);

          // The current day stores its index and arms the first collect or back click, once, to
          // claim this day's reward.
          if (currentDays == dayOffset) {
            clone.activeBackground.SetActive(true);
            currentDayIndex = index;
            backing.collect.onClick.join(backButtonClicked)
              .subscribeForOneEvent(_ => onCollectClicked(rewardConfig));
          }
          clone.passiveBackground.SetActive(currentDays != dayOffset);

          // The reward's left side holds coin rewards and its right side box rewards. Tier indexes
          // are clamped to the last icon, so c = 7 with 4 tiers selects index 3.
          foreach (var coinReward in rewardConfig.reward.leftValue) {
            clone.coinRewardTiers[System.Math.Min(c, clone.coinRewardTiers.Count - 1)].SetActive(true);
            clone.dayAmount.text = $"+ {coinReward.amount}";
            c++;
          }

          // A box reward replaces any coin amount text with the surprise-box label.
          if (rewardConfig.reward.isRight) {
            clone.boxesRewardTiers[System.Math.Min(boxTierIndex, clone.boxesRewardTiers.Count - 1)].SetActive(true);
            clone.dayAmount.text = "Suprise Box!";
            boxTierIndex++;
          }
        }
      }

      /// <summary>
      /// Set by reinit, so currentDay is only valid after reinit has built the cards.
      /// </summary>
      private int currentDayIndex;
      private DailyRewardBinding currentDay => days[currentDayIndex];

      /// <summary>
      /// Saved totals are credited at once, but view totals grow only after each flight lands, so
      /// the counters move in step with the effect.
      /// </summary>
      private void onCollectClicked(DailyRewardsModel.DailyReward rewardConfig) {
        var coinTransferAnimationDuration = 2.seconds();
        foreach (var coinReward in rewardConfig.reward.leftValue) {
          gameCoinsModel.savedCoins += coinReward.amount;
          onRewardClaim().onComplete(_ => {
            gameCoinsView.gameObject.SetActive(true);
            CoinTransferAnimation.spawnNewCoins(
              amount: 15,
              duration: coinTransferAnimationDuration,
              audioOpt: coinCollectAudio.some(),
              parent: currentDay.transform,
              pool: currentDay.coinTransferBinding.coinPool.pool,
              target: () => gameCoinsView.iconPosition
            ).subscribeForOneEvent(__ => {
              // Counts a separate counter from 0 up to the amount over 1 s; its only effect here
              // is calling outro when done. For 50 coins that is 50 steps of 0.02 s.
              var viewingTimer = new TimerData(Ref.a(0), coinReward.amount, 1f);
              viewingTimer.done += outro;
              numbers.Add(viewingTimer);
              // Raising viewCoins makes GameCoinsView tween its displayed count toward the new
              // total.
              gameCoinsModel.viewCoins += coinReward.amount;
            });
          });
        }

        foreach (var boxReward in rewardConfig.reward.rightValue) {
          // Makes the box button visible before the flight that targets its position.
          buyBoxButton.setActive(true);
          gameFreeBoxesModel.savedBoxes += boxReward.amount;
          onRewardClaim().onComplete(_ => {
            CoinTransferAnimation.spawnNewCoins(
              amount: boxReward.amount,
              duration: coinTransferAnimationDuration,
              audioOpt: coinCollectAudio.some(),
              parent: currentDay.transform,
              pool: currentDay.coinTransferBinding.boxPool.pool,
              target: () => buyBoxButton.transform.position
            ).subscribeForOneEvent(__ => gameFreeBoxesModel.viewBoxes += boxReward.amount);
            // Boxes have no count-up timer, so outro is scheduled 0.5 s after the 2 s flight.
            ASync.WithDelay(coinTransferAnimationDuration + 500.millis(), outro);
          });
        }
      }

      /// <summary>
      /// onCollectClicked calls this once per reward entry: it records a claim in the model and
      /// starts the card animation.
      /// </summary>
      private Future<Unit> onRewardClaim() {
        dailyRewardsModel.claimReward();
        return onRewardClaimAnimation();
      }

      /// <summary>
      /// Reparents the current card to the panel's parent so the card stays visible while the panel
      /// shrinks to zero. It completes once the card reaches the middle slot, or at once if it is
      /// the middle card.
      /// </summary>
      private Future<Unit> onRewardClaimAnimation() =>
        Future<Unit>.async(promise => {
          currentDay.transform.SetParent(backing.transform.parent);
          currentDay.checkmarkBox.gameObject.SetActive(false);
          currentDay.checkmark.SetActive(false);
          backing.transform.DOScale(Vector3.zero, backing.scaleDownDuration)
            .SetEase(backing.scaleDownEase);
          if (currentDayIndex == MID_DAY_INDEX) promise.complete(F.unit);
          else currentDay.transform
            .DOMove(days[MID_DAY_INDEX].transform.position, backing.moveDayToCenterDuration)
            .SetEase(backing.moveDayToCenterEase).OnComplete(() => promise.complete(F.unit));
        });

      /// <summary>
      /// Shrinks and destroys the current card, then signals outroComplete; reinit's Unity null
      /// check later skips this destroyed card.
      /// </summary>
      private void outro() {
        currentDay.transform.DOScale(Vector3.zero, backing.outroCurrentDayScaleDownDuration)
          .SetEase(backing.outroCurrentDayScaleDownEase).OnComplete(() => {
            Destroy(currentDay.gameObject);
            outroComplete.push(F.unit);
          });
}

      /// <summary>
      /// Blocks screen events until the outro completes, hides the collect button and plays the
      /// optional sound. On the next frame it pops in the checkmark, then the collect button, and
      /// only then enables the pulsing.
      /// </summary>
      private void play() {
        _blockScreenEvents.value = true;
        backing.collect.transform.localScale = Vector3.zero;
        getBackForMoreCoinsSound.playIfSet();
        ASync.NextFrame(() => {
          currentDay.checkmark.transform.localScale = Vector3.zero;
          currentDay.checkmark.gameObject.SetActive(true);
          currentDay.checkmark.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.InSine)
            .OnComplete(() => {
              backing.collect.transform.DOScale(Vector3.one, 0.25f)
                .SetEase(Ease.InSine).OnComplete(() => backing.collectSinusoidScale.enabled = true);
            });
        });
      }

      /// <summary>
      /// RemoveAll calls update on each timer and drops those that report completion.
      /// </summary>
      private void onUpdate() {
        if (numbers.nonEmpty()) numbers.RemoveAll(time => time.update());
      }

      /// <summary>
      /// Back is consumed and routed to the collect subscription rather than leaving the screen.
      /// </summary>
      public override bool handleBack() {
        backButtonClicked.push(F.unit);
        return true;
      }
    }
  }
}

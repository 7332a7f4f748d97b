/*
 * Tracks a daily streak and whether today's reward was claimed, both persisted in player prefs.
 * The constructor rolls the state forward once per run: on a new calendar day it clears the
 * claimed flag and extends or resets the streak. It then stores today as the last play day.
 * getDailyRewardByDay computes the reward for a streak day, and registerDConsole exposes the state
 * for debugging.
 */
using System;
using System.Collections.Immutable;
using Assets.Code.Daily;
using Assets.Code.Init;
using Assets.Code.Screens;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.Models {
  public class DailyRewardsModel {
    readonly LORVARELAnalytics analytics;

    private readonly PrefVal<uint>
      _streakLength;
    private readonly PrefVal<bool>
      claimed;

    public uint streakLength => this._streakLength.value;
    public bool isDailyRewardAvailable => !this.claimed.value;

    private readonly PrefVal<DateTime> lastPlayDay;
    public readonly DateTime nextRewardAvailableAt;
    
    public DailyRewardsModel(LORVARELAnalytics analytics) {
      this.analytics = analytics;
      
      var now = DateTime.Now;
      var today = now.Date;
      _streakLength = PrefVal.player.uinteger("daily-reward-streak");
      // The default of now means a first run sees today as the last play day and skips the streak
      // update.
      lastPlayDay = PrefVal.player.dateTime("last-play-day", now);
      claimed = PrefVal.player.boolean("claimed-todays-reward");

      if (lastPlayDay.value.Date != today) {
        this.claimed.value = false;
        // Only a gap of exactly one calendar day extends the streak: having played yesterday with
        // streak 3 gives 4, and a two-day gap gives 0.
        _streakLength.value =
          (uint)(today - this.lastPlayDay.value.Date == TimeSpan.FromDays(1) ? (int)this._streakLength.value + 1 : 0);
      }

      lastPlayDay.value = today;
      // This is the midnight that starts the day after construction.
      nextRewardAvailableAt = today.AddDays(1);
    }

#region DConsole
    public void registerDConsole(DConsoleRegistrar r, Daily.DailyRewards.Init view, ScreenController sc) {
      r.registerToggle("claimed", this.claimed);
      r.registerNumeric("streakLength", this._streakLength, Numeric.uInteger, ImmutableList.Create(0u));
      r.register("Set last play day yesterday", () => lastPlayDay.value = DateTime.Now.AddDays(-1));

      r.register("Show screen", () => {
        sc.changeScreen(view.updateForChangeScreen(sc.active.value));
      });
    }
#endregion

    public void claimReward() {
      this.claimed.value = true;
      // The event carries streakLength + 1, the day number of the reward just claimed.
      this.analytics.report(new AE_ClaimDailyReward(_streakLength.value + 1));
    }


#region DailyReward
    public struct DailyReward {
      public readonly Either<CoinReward, BoxReward> reward;

      public DailyReward(Either<CoinReward, BoxReward> reward) {
        this.reward = reward;
      }

      public struct CoinReward {
        public readonly int amount;

        public CoinReward(int amount) {
          this.amount = amount;
        }
      }

      public struct BoxReward {
        public readonly int amount;

        public BoxReward(int amount) {
          this.amount = amount;
        }
      }
    }

    /// <summary>
    /// Every fifth day gives boxes, day / 5 of them; other days give 75 coins per day. Day 10 gives
    /// 2 boxes and day 7 gives 525 coins.
    /// </summary>
    public DailyReward getDailyRewardByDay(int day) =>
      new DailyReward(
        day % 5 == 0
          ? Either<DailyReward.CoinReward, DailyReward.BoxReward>.Right(new DailyReward.BoxReward(day / 5))
          : Either<DailyReward.CoinReward, DailyReward.BoxReward>.Left(new DailyReward.CoinReward(75 * day))
      );
#endregion
  }
}

/*
 * Schedules the game's local notifications for daily rewards, world unlocks and car unlock
 * readiness. Each public schedule method tags a payload with a source and an intent and picks a
 * target time. It then calls scheduleNotificationWithDebug, which either uses a persisted
 * developer interval counted from now or adds a random offset within the hour to the target.
 * scheduleNotification turns the result into a delay, logs it, hands it to LocalNotifications and
 * reports an analytics event. checkUserDataIsLocalNotification lets receivers recognise these
 * payloads by their source entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Assets.Code.Daily;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using static com.beltelor.LORVARELLib.Data.PrefValRW;
using static com.beltelor.LORVARELLib.Data.Duration;
using static com.beltelor.LORVARELLib.Functional.Option;
using static com.beltelor.LORVARELLib.Data.DurationExts;

namespace Assets.Code.Init.LocalNotification {
  public static class LocalNotificationScheduler {
    private const int WORLDS_UNLOCKED_EVERY_N_DAYS = 7;
    private const int START_HOUR_WORLD_UNLOCK = 9;
    private const int START_HOUR_DAILY_REWARD = 18;

    private const string UD_SOURCE_KEY = "source";
    private const string UD_SOURCE_VALUE = "local_notification";

    private const string UD_INTENT_KEY = "intent";
    private const string UD_INTENT_VALUE_DAILYREWARDS = "daily_rewards";
    private const string UD_INTENT_VALUE_WORLDUNLOCK = "world_unlock";
    private const string UD_INTENT_VALUE_CARUNLOCKREADY = "car_unlock_ready";

    /// <summary>
    /// Only the source entry is checked; the intent is ignored. A payload without a "source" key,
    /// or with another source value, yields false.
    /// </summary>
    public static bool checkUserDataIsLocalNotification(IDictionary<string, string> userData)
    => userData.get(UD_SOURCE_KEY).exists(UD_SOURCE_VALUE);

    /// <summary>
    /// Each override is a persistent player pref under its own key, created on first get. None (the
    /// default) keeps the computed time; Some(d) fires d after scheduling.
    /// </summary>
    private static readonly LazyVal<PrefVal<Option<Duration>>> devLocalNotificationScheduleIntervalDailyRewards
     = F.lazy(() => localNotificationDuration("MainControllerFKRs_devLocalNotificationScheduleMinuteIntervalDailyRewards"));
    private static readonly LazyVal<PrefVal<Option<Duration>>> devLocalNotificationScheduleIntervalWorldUnlock
     = F.lazy(() => localNotificationDuration("MainControllerFKRs_devLocalNotificationScheduleMinuteIntervalWorldUnlock"));
    private static readonly LazyVal<PrefVal<Option<Duration>>> devLocalNotificationScheduleIntervalCarUnlockReady
     = F.lazy(() => localNotificationDuration("MainControllerFKRs_devLocalNotificationScheduleIntervalCarUnlockReady"));
    /// <summary>
    /// Shared serializer for the three override prefs. It is declared after them, but the prefs are
    /// lazy, so it is already set when localNotificationDuration runs; creating them eagerly would
    /// read it before its initializer.
    /// </summary>
    private static readonly IPrefValueRW<Option<Duration>> rw = opt(Duration.serializedRW);

    /// <summary>
    /// Runs once, on first use of the class. It adds console controls each time the debug console
    /// is shown, but only for the daily reward and world unlock overrides; the car unlock override
    /// gets no control here.
    /// </summary>
    static LocalNotificationScheduler() {
      DConsole.instance.onShow += dc => {
        dc.registrarFor("Daily Rewards Notifications").registerNumericOpt(
          "Interval override", devLocalNotificationScheduleIntervalDailyRewards.get,
          Duration.fromSeconds(-1), Duration.numeric,
          ImmutableList.Create(5.seconds(), 10.seconds(), 15.seconds(), 20.seconds())
        );
        dc.registrarFor("World Unlock Notifications").registerNumericOpt(
          "Interval override", devLocalNotificationScheduleIntervalWorldUnlock.get,
          Duration.fromSeconds(-1), Duration.numeric,
          ImmutableList.Create(5.seconds(), 10.seconds(), 15.seconds(), 20.seconds())
        );
      };
    }

    private static PrefVal<Option<Duration>> localNotificationDuration(string key) =>
      PrefVal.player.create<Option<Duration>>(key, Option<Duration>.None, rw, persistent: true);

    /// <summary>
    /// Returns startHour on the day of rewardAvailableAt, pushed daysToSkip days later if that hour
    /// has already been reached. For example, a reward at 14:30 with startHour 9 and skip 1 gives
    /// 09:00 the next day, a reward at 07:00 gives 09:00 the same day, and 14:30 with startHour 18
    /// gives 18:00 the same day.
    /// </summary>
    public static DateTime localNotificationRangeStart(
      DateTime rewardAvailableAt, int startHour, int daysToSkip
    ) {
      var result = rewardAvailableAt.Date;
      if (rewardAvailableAt.Hour >= startHour) result = result.AddDays(daysToSkip);
      return result.AddHours(startHour);
    }

    public static void scheduleUnlockWorldNotification(
      LocalNotifications notifications, DateTime nextRewardAvailableAt, NotificationTexts texts, ILog log, LORVARELAnalytics analytics
    ) {
      var userData = prepUserData(UD_INTENT_VALUE_WORLDUNLOCK);
      scheduleNotificationWithDebug(
        devLocalNotificationScheduleIntervalWorldUnlock.get,
        localNotificationRangeStart(nextRewardAvailableAt, START_HOUR_WORLD_UNLOCK, 1),
        notifications, texts, log, analytics, userData, LocalNotificationId.WORLD_UNLOCK
      );
    }

    public static void scheduleDailyRewardNotification(
      LocalNotifications notifications, DateTime nextRewardAvailableAt, NotificationTexts texts, ILog log, LORVARELAnalytics analytics
    ) {
      var userData = prepUserData(UD_INTENT_VALUE_DAILYREWARDS);
      scheduleNotificationWithDebug(
        devLocalNotificationScheduleIntervalDailyRewards.get,
        localNotificationRangeStart(nextRewardAvailableAt, START_HOUR_DAILY_REWARD, 1),
        notifications, texts, log, analytics, userData, LocalNotificationId.DAILY_REWARD
      );
    }

    public static void scheduleCarUnlockReadyNotification(
      LocalNotifications notifications, DateTime nextRewardAvailableAt, NotificationTexts texts, ILog log, LORVARELAnalytics analytics
    ) {
      // Unlike the other two kinds, the car unlock uses the availability time as it is, with no
      // hour-of-day window.
      var userData = prepUserData(UD_INTENT_VALUE_CARUNLOCKREADY);
      scheduleNotificationWithDebug(
        devLocalNotificationScheduleIntervalCarUnlockReady.get,
        nextRewardAvailableAt,
        notifications, texts, log, analytics, userData, LocalNotificationId.CAR_UNLOCK
      );
    }

    private static void scheduleNotificationWithDebug(
      PrefVal<Option<Duration>> debugPrefValue, DateTime scheduleRewardNotification, LocalNotifications notifications, NotificationTexts texts, ILog log, LORVARELAnalytics analytics, IDictionary<string, string> userData, LocalNotificationId id
    ) {
      // With an override, the computed time is ignored and the notification fires that many
      // seconds from now. Without one, a random number of seconds up to one hour is added,
      // spreading notifications over the hour after the window start.
      var scheduleAt = debugPrefValue.value.fold(
        () => scheduleRewardNotification.AddSeconds(UnityEngine.Random.Range(0, 1.hour().seconds)),
        duration => DateTime.Now.AddSeconds(duration.seconds)
      );
      scheduleNotification(notifications, scheduleAt, texts, log, analytics, userData, id);
    }

    public static void scheduleNotification(
      LocalNotifications notifications, DateTime scheduleAt, NotificationTexts texts, ILog log, LORVARELAnalytics analytics, IDictionary<string, string> userData, LocalNotificationId id
    ) {
      // If scheduleAt is already past, this duration is negative and is passed on unchanged.
      var notifyAfter = new Duration(scheduleAt - DateTime.Now);
      if (log.isDebug()) log.debug(
        $"Scheduling local notification ({id}), {texts} at " +
        $"{scheduleAt} ({notifyAfter} from now), {nameof(userData)}={userData.asDebugString()}"
      );
      // The id is wrapped in Some so this purpose's own id is used rather than LocalNotifications
      // falling back to DEFAULT.
      notifications.schedule(
        notifyAfter, texts.title, texts.text, id.some(), userData
      );
      // The analytics event is reported after the schedule call and records the absolute time, not
      // the delay.
      analytics.report(
        new AE_LocalNotificationScheduled(id, scheduleAt, userData)
      );
    }

    /// <summary>
    /// Builds a new dictionary on each call, holding exactly the source and intent entries read by
    /// checkUserDataIsLocalNotification.
    /// </summary>
    private static Dictionary<string, string> prepUserData(string intent) =>
      F.dict(
        F.t(UD_SOURCE_KEY, UD_SOURCE_VALUE),
        F.t(UD_INTENT_KEY, intent)
      );
  }
}

/*
 * Stores in player prefs when the next car unlock becomes available, prices an unlock by the time
 * still left, and keeps a single local notification in step with that timer. carUnlocked and
 * setTimerToZero move the timer and then rebuild the notification through
 * checkIfThereAreCarsAvailable.
 */
using System;
using Assets.Code;
using Assets.Code.Configuration;
using Assets.Code.Daily;
using Assets.Code.Init.LocalNotification;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace Code.Screens.Forwarded {
  public class CarUnlocksController {
    static readonly NotificationTexts texts =
      new NotificationTexts("A new car is ready!", "Come and unlock it now.");

    public readonly NewCarUnlockingModelCfg config;
    public readonly PrefVal<int> unlockedCarTimes = PrefVal.player.integer("car-unlocked-times");
    readonly Func<bool> skinCanBeUnlocked;
    readonly LocalNotifications notifications;
    readonly LORVARELAnalytics analytics;
    /// <summary>
    /// Starts at DateTime.MinValue when nothing is stored, so the first unlock has no wait.
    /// </summary>
    readonly IRxRef<DateTime> _carAvailableAt =
      PrefVal.player.dateTime("car-unlock-available-at", DateTime.MinValue).toRxRef();
    public IRxVal<DateTime> carAvailableAt => _carAvailableAt;

    public CarUnlocksController(
      NewCarUnlockingModelCfg config, Func<bool> skinCanBeUnlocked,
      LocalNotifications notifications, LORVARELAnalytics analytics
    ) {
      this.config = config;
      this.skinCanBeUnlocked = skinCanBeUnlocked;
      this.notifications = notifications;
      this.analytics = analytics;
    }

    public Duration remainingUnlockTime {
      get {
        // Time already past is clamped to zero: a car that became available a minute ago gives
        // zero, not minus one minute.
        var left = carAvailableAt.value - DateTime.Now;
        return left > TimeSpan.Zero ? new Duration(left) : Duration.zero;
      }
    }

    public int currentPrice => config.carUnlockPrice(remainingUnlockTime);

    public void carUnlocked() {
      unlockedCarTimes.value++;
      _carAvailableAt.value = DateTime.Now + config.carUnlockCooldown;
      checkIfThereAreCarsAvailable();
    }

    public void setTimerToZero() {
      _carAvailableAt.value = DateTime.Now;
      checkIfThereAreCarsAvailable();
    }

    public void checkIfThereAreCarsAvailable() {
      // The old notification is always cancelled. A new one is scheduled only when notifications
      // are on, a skin can be unlocked and time remains, so after setTimerToZero none is
      // scheduled.
      notifications.cancelNotification(LocalNotificationId.CAR_UNLOCK);
      if (Settings.localNotificationsEnabled.value && skinCanBeUnlocked() && remainingUnlockTime > Duration.zero)
        LocalNotificationScheduler.scheduleCarUnlockReadyNotification(
          notifications, carAvailableAt.value, texts, Log.defaultLogger, analytics
        );
    }
  }
}

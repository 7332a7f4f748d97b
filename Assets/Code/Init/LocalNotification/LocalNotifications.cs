/*
 * Wraps the UTNotifications manager singleton. The constructor routes every received notification
 * into a subject exposed as receivedNotifications, initialises the manager and adds debug console
 * commands. Post, schedule and cancel calls go straight to the manager, turning Durations into
 * seconds and using LocalNotificationId.DEFAULT when no id is given. An extension method formats
 * received notifications as one-line text for logs.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace Assets.Code.Init.LocalNotification {
  public class LocalNotifications {
    private readonly UTNotifications.Manager instance;
    private readonly ReplaySubject<UTNotifications.ReceivedNotification> _receivedNotifications;
    public IObservable<UTNotifications.ReceivedNotification> receivedNotifications => _receivedNotifications;

    public LocalNotifications() {
      instance = UTNotifications.Manager.Instance;
      _receivedNotifications = new ReplaySubject<UTNotifications.ReceivedNotification>();
      // Each batch the manager reports is split and pushed one notification at a time. The handler
      // is attached before Initialize runs.
      instance.OnNotificationsReceived += received => {
        foreach (var n in received) _receivedNotifications.push(n);
      };
      instance.Initialize(true);
      DConsole.instance.onShow += registerDebugCommands;
    }

    /// <summary>
    /// Shows a notification at once. A missing id becomes DEFAULT (1), so every id-less post shares
    /// that one id.
    /// </summary>
    public void post(
      string title, string text, 
      Option<LocalNotificationId> id = default(Option<LocalNotificationId>), 
      IDictionary<string, string> userData = null
    ) =>
      instance.PostLocalNotification(
        title, text, id.getOrElse(LocalNotificationId.DEFAULT).id, userData
      );

    /// <summary>
    /// The delay is passed in seconds, as milliseconds divided by 1000; for example, 10.seconds()
    /// gives 10000 ms and then 10.
    /// </summary>
    public void schedule(
      Duration notifyAfter, string title, string text, 
      Option<LocalNotificationId> id = default(Option<LocalNotificationId>), 
      IDictionary<string, string> userData = null
    ) =>
      instance.ScheduleNotification(
        notifyAfter.millis / 1000,
        title, text, id.getOrElse(LocalNotificationId.DEFAULT).id, userData
      );

    /// <summary>
    /// The first delay and the repeat interval are both converted to seconds the same way as in
    /// schedule.
    /// </summary>
    public void scheduleRepeating(
      Duration notifyAfter, Duration interval, string title, string text,
      Option<LocalNotificationId> id = default(Option<LocalNotificationId>), 
      IDictionary<string, string> userData = null
    ) =>
      instance.ScheduleNotificationRepeating(
        notifyAfter.millis / 1000, interval.millis / 1000,
        title, text, id.getOrElse(LocalNotificationId.DEFAULT).id, userData
      );

    public void cancelAll() =>
      instance.CancelAllNotifications();

    /// <summary>
    /// Cancels by the raw integer id, so it matches notifications posted or scheduled with that
    /// LocalNotificationId.
    /// </summary>
    public void cancelNotification(LocalNotificationId id) =>
      instance.CancelNotification(id.id);

    /// <summary>
    /// Commands are registered again each time the console is shown. They all share one test
    /// payload and a 10-second delay, and they use DEFAULT as the id.
    /// </summary>
    private void registerDebugCommands(DConsole dc) {
      var reg = dc.registrarFor(nameof(LocalNotifications));
      var testUserData = F.dict(F.t("param-a", "value-a"));
      var dur = 10.seconds();
      reg.register("post", () => post(
        "Simple Local", "This is simple local notification.", userData: testUserData
      ));
      // Posts a title that contains emoji characters.
      reg.register("post unicode bug", () => post(
        "Dragon Panda world unlocked!🐲🐼",
        "DRAGON PANDA world is free for a limited time!", userData: testUserData
      ));
      reg.register(
        $"{nameof(schedule)} (in {dur.seconds}s)",
        () => schedule(dur, "Delayed local", "This is delayed local notification.", userData: testUserData)
      );
      reg.register(
        $"{nameof(scheduleRepeating)} (delay & interval = {dur.seconds}s)",
        () => scheduleRepeating(
          dur, dur, "Delayed Repeating", "This is delayed repeating notification.", 
          userData: testUserData
        )
      );
      reg.register(nameof(cancelAll), cancelAll);
    }
  }

  public static class LocalNotificationsExts {
    /// <summary>
    /// Produces a single bracketed line of id, profile, title, text and userData; quotes around
    /// text fields make empty values visible.
    /// </summary>
    public static string asString(
      this UTNotifications.ReceivedNotification n
    ) {
      var sb = $"{nameof(UTNotifications.ReceivedNotification)}[";
      sb += $"{nameof(n.id)}: {n.id}, ";
      sb += $"{nameof(n.notificationProfile)}: '{n.notificationProfile}', ";
      sb += $"{nameof(n.title)}: '{n.title}', ";
      sb += $"{nameof(n.text)}: '{n.text}', ";
      sb += $"{nameof(n.userData)}: {n.userData.asDebugString()}";
      sb += $"]";
      return sb;
    }
  }
}

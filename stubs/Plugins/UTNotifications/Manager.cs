// Stand-in for the UTNotifications plug-in: the device's notification service is not here, so scheduled
// notifications are kept in `notifications` for the engine's part to read; nothing is received unless pushed with `deliver`.
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications {
  /// <summary>
  /// Each post or schedule call drops any stored entry with the same id, then stores a new one with
  /// its delay, repeat interval and call time; a post has zero delay.
  /// </summary>
  public sealed class ReceivedNotification {
    public readonly string title, text, notificationProfile;
    public readonly int id, badgeNumber;
    public readonly IDictionary<string, string> userData;

    public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber) {
      this.title = title; this.text = text; this.id = id; this.userData = userData;
      this.notificationProfile = notificationProfile; this.badgeNumber = badgeNumber;
    }
  }

  public sealed class ScheduledNotification {
    public readonly ReceivedNotification notification;
    public readonly int triggerInSeconds, intervalSeconds;
    public readonly float scheduledAt;

    internal ScheduledNotification(ReceivedNotification notification, int triggerInSeconds, int intervalSeconds) {
      this.notification = notification;
      this.triggerInSeconds = triggerInSeconds;
      this.intervalSeconds = intervalSeconds;
      scheduledAt = Time.realtimeSinceStartup;
    }
  }

  public sealed class Manager : MonoBehaviour {
    public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

    static Manager instance;
    public readonly List<ScheduledNotification> notifications = new List<ScheduledNotification>();
    public event OnNotificationsReceivedHandler OnNotificationsReceived;

    public static Manager Instance {
      get {
        if (instance == null) {
          var go = new GameObject("UTNotificationsManager");
          DontDestroyOnLoad(go);
          instance = go.AddComponent<Manager>();
        }
        return instance;
      }
    }

    /// <summary>
    /// Initialize ignores its arguments and answers true; UTNotifications reports there whether
    /// setup succeeded.
    /// </summary>
    public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false) => true;

    public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1) =>
      add(title, text, id, userData, notificationProfile, badgeNumber, 0, 0);

    public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1) =>
      add(title, text, id, userData, notificationProfile, badgeNumber, triggerInSeconds, 0);

    public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1) =>
      add(title, text, id, userData, notificationProfile, badgeNumber, firstTriggerInSeconds, intervalSeconds);

    void add(string title, string text, int id, IDictionary<string, string> userData, string profile, int badge, int trigger, int interval) {
      CancelNotification(id);
      notifications.Add(new ScheduledNotification(new ReceivedNotification(title, text, id, userData, profile, badge), trigger, interval));
    }

    public void CancelNotification(int id) => notifications.RemoveAll(n => n.notification.id == id);
    public void CancelAllNotifications() => notifications.Clear();

  }
}

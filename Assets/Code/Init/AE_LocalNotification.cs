/*
 * Analytics events for a local notification being scheduled or opened. The base class holds the
 * notification id, the time and optional user data, and subclasses only supply the event name.
 * Firebase parameters are built in one place, and Flurry reuses them by turning every value into a
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.GoogleAnalytics;

namespace Assets.Code.Init {
  public abstract class AE_LocalNotificationBase : 
    IConvertableToGAEvent, IConvertableToGA, 
    INamedAnalyticsEvent, IAnalyticsEvent, IFirebaseEvent, IFlurryEvent {
    private readonly LocalNotification.LocalNotificationId id;
    private readonly DateTime at;

    public abstract string eventName { get; }

    /// <summary>
    /// A null userData becomes None through opt(), so firebaseParams then adds no user-data
    /// entries.
    /// </summary>
    private readonly Option<IDictionary<string, string>> userDataOpt;

    public AE_LocalNotificationBase(
      LocalNotification.LocalNotificationId id, DateTime at, IDictionary<string, string> userData = null
    ) {
      this.id = id;
      this.at = at;
      userDataOpt = userData.opt();
    }

    /// <summary>
    /// The event's second argument is the whole id's ToString(), while Firebase uses id.id instead.
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, 
      id.ToString()
    );

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      // Time-of-day fields come from the local DateTime as given. For example, 14:30:15 yields
      // hour 14, minute 30, second 15 and seconds_from_day_start 52215 (14·3600 + 30·60 + 15).
      var builtinParams = FirebaseEvent
        .createEmptyParams()
        .addAnd("notification_id", id.id.ToString().firebaseParam(FirebaseEvent.Trim.KeepRightSide))
        .addAnd("at", at.ToString().firebaseParam(FirebaseEvent.Trim.KeepRightSide))
        .addAnd("hour", FirebaseEvent.param(at.Hour))
        .addAnd("minute", FirebaseEvent.param(at.Minute))
        .addAnd("second", FirebaseEvent.param(at.Second))
        .addAnd("seconds_from_day_start", (at - at.Date).TotalSeconds.roundToLong().firebaseParam())
        ;
      foreach (var _ud in userDataOpt) {
        foreach (var kv in _ud) {
          // Each user key gets a "ud_" prefix, so "level" becomes "ud_level" and cannot clash with
          // the built-in names, none of which start with "ud_".
          builtinParams.Add($"ud_{kv.Key}", kv.Value.firebaseParam(FirebaseEvent.Trim.KeepRightSide));
        }
      }
      return builtinParams;
    }

    /// <summary>
    /// Each OneOf value is folded to text: strings pass through unchanged, and longs and doubles
    /// use ToString.
    /// </summary>
    public IDictionary<string, string> flurryParams() => firebaseParams().ToDictionary(
      kv => kv.Key,
      kv => kv.Value.fold(
        s => s,
        l => l.ToString(),
        d => d.ToString()
      )
    );
  }

  /// <summary>
  /// Differs from its sibling only in the event name.
  /// </summary>
  public class AE_LocalNotificationScheduled : AE_LocalNotificationBase {
    public override string eventName => "local_notification_scheduled";

    public AE_LocalNotificationScheduled(
      LocalNotification.LocalNotificationId id,
      DateTime at, IDictionary<string, string> userData = null
    ) : base(id, at, userData) {
    }
  }

  public class AE_LocalNotificationOpened : AE_LocalNotificationBase {
    public override string eventName => "local_notification_opened";

    public AE_LocalNotificationOpened(
      LocalNotification.LocalNotificationId id,
      DateTime at, IDictionary<string, string> userData = null
    ) : base(id, at, userData) {
    }
  }
}

/*
 * Builds analytics senders around a per-player identity kept in player preferences. The client id
 * defaults to a new GUID and the segment to a random integer from 0 up to but not including
 * int.MaxValue. Both defaults are computed once, when the class initializes. crunchy reads the
 * preferences' current values on every call. stack combines a log, three other trackers and a
 * fresh crunchy sender into one stack. The advertising id is a future that is already completed
 * with None.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Data;

namespace com.beltelor.ObroVia {
  public static class ObroViaAnalytics {
    public static readonly PrefVal<string> clientId = PrefVal.player.str("obrovia-client-id", Guid.NewGuid().ToString());
    public static readonly PrefVal<int> segment =
      PrefVal.player.integer("obrovia-segment", UnityEngine.Random.Range(0, int.MaxValue));

    /// <summary>The device's advertising id: Google Play services answer it on Android; there are none here.</summary>
    public static readonly Future<Option<string>> androidAdvertisingIdClientInfo = Future.successful(F.none<string>());

    public static LORVARELAnalytics crunchy(Option<GeocodeResult> deviceGeocoding, Future<Option<string>> experimentName) =>
      new LORVARELAnalyticsCrunchy(LORVARELSettings.crunchyUrl, clientId.value, segment.value, deviceGeocoding, experimentName);

    public static LORVARELAnalytics stack(
      Option<GeocodeResult> deviceGeocoding, Future<Option<string>> experimentName,
      LORVARELAnalyticsSettings settings, ILog log
    ) => new LORVARELAnalyticsStack(
      log, new LORVARELAnalyticsGA(settings), LORVARELAnalyticsFirebase.instance, LORVARELAnalyticsFlurry.instance,
      crunchy(deviceGeocoding, experimentName)
    );
  }
}

/*
 * Sends analytics events to several back ends. The stack passes each event, in order, to every
 * service it holds. Each service checks the event's interfaces and forwards only what it can use,
 * so an event a service does not understand is dropped there. The Google Analytics service filters
 * hits by category against the optional whitelist in the settings. The Firebase and Flurry
 * services log named events, and the crunchy service posts a form built from the event plus the
 * client id, segment, country and experiment.
 */
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Data;
using FlurrySDK;
using UnityEngine;

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsStack : LORVARELAnalytics {
    readonly ImmutableArray<LORVARELAnalytics> services;
    readonly ILog log;

    public LORVARELAnalyticsStack(ILog log, params LORVARELAnalytics[] services) {
      this.log = log;
      this.services = services.ToImmutableArray();
    }

    public void report(IAnalyticsEvent evt) {
      // Logged once per event, before any service sees it.
      if (log.isDebug()) log.debug($"[Analytics] {evt}");
      // Services are called in the order they were passed to the constructor.
      foreach (var service in services) service.report(evt);
    }
  }

  public class LORVARELAnalyticsStackDevel : LORVARELAnalyticsStack {
    /// <summary>
    /// The development stack holds at most the crunchy service; an empty option gives a stack that
    /// only writes the debug log.
    /// </summary>
    public LORVARELAnalyticsStackDevel(Option<LORVARELAnalytics> crunchy, ILog log) : base(log, crunchy.asEnum().ToArray()) { }
  }

  class LORVARELAnalyticsGA : LORVARELAnalytics {
    readonly LORVARELAnalyticsSettings settings;

    public LORVARELAnalyticsGA(LORVARELAnalyticsSettings settings) { this.settings = settings; }

    /// <summary>
    /// Without a whitelist every category passes; with one, only the categories it lists pass.
    /// </summary>
    bool whitelisted(string category) => settings.eventWhitelist.fold(true, w => w.gaWhitelist.Contains(category));

    public void report(IAnalyticsEvent evt) {
      // These checks do not exclude one another: an event implementing several of the interfaces
      // is sent in each of those forms.
      if (evt is IConvertableToGAEvent e) send(e.toGA());
      if (evt is IConvertableToGAEvents es) foreach (var hit in es.toGA()) send(hit);
      if (evt is IConvertableToGATimings ts)
        foreach (var hit in ts.toGA()) if (whitelisted(hit.category)) GAClient.send(hit);
      if (evt is IConvertableToGAAppView view) GAClient.send(view.toGA());
    }

    void send(GAEvent hit) {
      if (whitelisted(hit.category)) GAClient.send(hit);
    }
  }

  class LORVARELAnalyticsFirebase : LORVARELAnalytics {
    public static readonly LORVARELAnalyticsFirebase instance = new LORVARELAnalyticsFirebase();
    LORVARELAnalyticsFirebase() { }

    public void report(IAnalyticsEvent evt) {
      if (evt is IFirebaseEvent e) FirebaseAnalytics.logEvent(e.eventName, e.firebaseParams());
    }
  }

  class LORVARELAnalyticsFlurry : LORVARELAnalytics {
    public static readonly LORVARELAnalyticsFlurry instance = new LORVARELAnalyticsFlurry();
    LORVARELAnalyticsFlurry() { }

    public void report(IAnalyticsEvent evt) {
      if (evt is IFlurryEvent e) Flurry.logEvent(e.eventName, e.flurryParams());
    }
  }

  class LORVARELAnalyticsCrunchy : LORVARELAnalytics {
    readonly Url url;
    readonly string clientId;
    readonly int segment;
    readonly Option<GeocodeResult> deviceGeocoding;
    readonly Future<Option<string>> experimentName;

    public LORVARELAnalyticsCrunchy(
      Url url, string clientId, int segment, Option<GeocodeResult> deviceGeocoding, Future<Option<string>> experimentName
    ) {
      this.url = url;
      this.clientId = clientId;
      this.segment = segment;
      this.deviceGeocoding = deviceGeocoding;
      this.experimentName = experimentName;
    }

    public void report(IAnalyticsEvent evt) {
      // Events that carry no crunchy data are not posted.
      if (!(evt is ICrunchyEvent e)) return;
      var data = e.crunchy;
      var form = new WWWForm();
      form.AddField("event", data.name);
      form.AddField("client_id", clientId);
      form.AddField("segment", segment.ToString());
      // Country and experiment are added only when known. The future's value is flattened, so a
      // future still pending and a completed None both add no experiment field.
      foreach (var geo in deviceGeocoding) form.AddField("country", geo.countryCode);
      foreach (var name in experimentName.value.flatten()) form.AddField("experiment", name);
      // Each pair is sent as data[key]; for example, key "level" with value "3" becomes the field
      // data[level] = 3.
      foreach (var kv in data.data) form.AddField($"data[{kv.Key}]", kv.Value);
      // The request is started and its result is not read here.
      new WWW(url, form).forSideEffects();
    }
  }
}

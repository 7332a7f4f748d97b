using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Assets.Code.Init;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.Services;
using FlurrySDK;
using UnityEngine;
using Xunit;

/// <summary>The framework's services: config fetching, analytics, sub-systems. Servers are stand-ins on this machine.</summary>
public class ServicesTests : EngineTest {
  /// <summary>The config and crunchy servers: serves tests/data, keeps what is posted to it.</summary>
  internal class Server : IDisposable {
    static string dataDir([CallerFilePath] string file = "") => Path.Combine(Path.GetDirectoryName(file), "data");

    public static int freePort() {
      var l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      var port = ((IPEndPoint) l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    readonly HttpListener listener = new HttpListener();
    public readonly Url url = new Url($"http://127.0.0.1:{freePort()}/");
    public readonly ConcurrentQueue<string> posts = new ConcurrentQueue<string>();
    public int delayMs;

    public Server() {
      listener.Prefixes.Add(url);
      listener.Start();
      Task.Run(async () => {
        while (listener.IsListening) answer(await listener.GetContextAsync());
      });
    }

    async void answer(HttpListenerContext ctx) {
      await Task.Delay(delayMs);
      var file = Path.Combine(dataDir(), ctx.Request.Url.AbsolutePath.TrimStart('/'));
      try {
        if (ctx.Request.HttpMethod == "POST") posts.Enqueue(new StreamReader(ctx.Request.InputStream).ReadToEnd());
        else if (File.Exists(file)) ctx.Response.OutputStream.Write(File.ReadAllBytes(file));
        else ctx.Response.StatusCode = 404;
        ctx.Response.Close();
      }
      catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { }
    }

    public void Dispose() => listener.Close();
  }

  internal class Recorded : LORVARELAnalytics {
    public readonly List<IAnalyticsEvent> events = new List<IAnalyticsEvent>();
    public void report(IAnalyticsEvent evt) => events.Add(evt);
  }

  internal static void runUntil(Func<bool> done) {
    var time = Stopwatch.StartNew();
    while (!done() && time.Elapsed.TotalSeconds < 10) { EngineLoop.frame(); Thread.Sleep(1); }
  }

  static LORVARELConfigFetcherUrls urls(params Url[] urls) => new LORVARELConfigFetcherUrls(urls.ToImmutableArray(), false);
  static readonly Url nobody = new Url($"http://127.0.0.1:{Server.freePort()}/");

  [Fact]
  public void aConfigIsFetchedFromTheFirstServerThatAnswersWithTheDevicesDetails() {
    using (var server = new Server()) {
      var fetched = LORVARELConfigFetcher.instance.fetch(
        new CfgVer("game-common-1"), F.some(new GeocodeResult("LT")), Duration.fromSeconds(60),
        urls(nobody + new Url("config/game-common.json"), server.url + new Url("config/game-common.json")),
        F.some(new Age(5)), Log.defaultLogger
      );
      runUntil(() => fetched.isCompleted);

      var cfg = fetched.value.get.rightOrThrow;
      Assert.Equal(new CfgVer("game-common-1"), cfg.version);
      Assert.Equal($"{server.url}config/game-common.json?version=game-common-1&country=LT&age=5", cfg.configJson.urls.fetchUrl.AbsoluteUri);
      Assert.Equal(30u, LORVARELConfigCreator.apply(cfg.configJson, Config.configPathedParser("game.target-fps", Config.uintParser), null).rightOrThrow);
    }
  }

  [Fact]
  public void aFetchFailsWhenNoServerAnswersAndInTimeWhenTheServerIsTooSlow() {
    var down = LORVARELConfigFetcher.instance.fetch(
      new CfgVer("1"), F.none<GeocodeResult>(), Duration.fromSeconds(60), urls(nobody, nobody), F.none<Age>(), Log.defaultLogger
    );
    runUntil(() => down.isCompleted);
    Assert.Equal(2, down.value.get.leftOrThrow.errors.Count);

    using (var server = new Server { delayMs = 3000 }) {
      var slow = LORVARELConfigFetcher.instance.fetch(
        new CfgVer("1"), F.none<GeocodeResult>(), Duration.fromSeconds(1), urls(server.url + new Url("config/game-common.json")),
        F.none<Age>(), Log.defaultLogger
      );
      EngineLoop.runFor(0.9f);
      Assert.False(slow.isCompleted);
      EngineLoop.runFor(0.2f);
      Assert.Contains("no answer", slow.value.get.leftOrThrow.ToString());
    }
  }

  [Fact]
  public void anEventReachesEachAnalyticsServiceInItsForm() {
    using (var server = new Server()) {
      LORVARELSettings.crunchyUrl = server.url + new Url("crunchy");
      var analytics = ObroViaAnalytics.stack(
        F.some(new GeocodeResult("LT")), Future.successful(F.some("PacketZoom")), new LORVARELAnalyticsSettings(), Log.defaultLogger
      );
      analytics.report(new AE_LinkClicked("https://example/rate"));

      Assert.Equal(new GAEvent("link_clicked", "https://example/rate"), GAClient.sent.Last());
      Assert.Equal(("link_clicked", "https://example/rate"), (FirebaseAnalytics.logged.Last()._1, FirebaseAnalytics.logged.Last()._2["url"].fold(s => s, l => "", d => "")));
      Assert.Equal(("link_clicked", "https://example/rate"), (Flurry.logged.Last().Key, Flurry.logged.Last().Value["url"]));
      runUntil(() => server.posts.Count > 0);
      var crunchy = HttpUtility.ParseQueryString(server.posts.Single());
      Assert.Equal(
        ("link", "LT", "PacketZoom", "https://example/rate", ObroViaAnalytics.clientId.value),
        (crunchy["event"], crunchy["country"], crunchy["experiment"], crunchy["data[url]"], crunchy["client_id"])
      );
    }
  }

  [Fact]
  public void theWhitelistKeepsOtherEventsFromGoogleAnalyticsOnly() {
    var settings = new LORVARELAnalyticsSettings { eventWhitelist = F.some(new AnalyticsEventWhitelist(ImmutableHashSet.Create("on_trigger"))) };
    var analytics = ObroViaAnalytics.stack(F.none<GeocodeResult>(), Future.successful(F.none<string>()), settings, Log.defaultLogger);
    GAClient.sent.Clear();
    Flurry.logged.Clear();

    analytics.report(new AE_OnTrigger("jump", "rock"));
    analytics.report(new AE_RVWatchedForWorld("Jungle"));
    analytics.report(new AE_ScreenView("Start"));

    Assert.Equal(new object[] { new GAEvent("on_trigger", "jump", "rock"), new GAAppView("Start") }, GAClient.sent);
    Assert.Equal(3, Flurry.logged.Count);
  }

  [Fact]
  public void aDelayedSubsystemInitsOnceWhenItsSourceArrives() {
    var source = F.none<int>();
    var inits = 0;
    var analytics = new Recorded();
    var subsystem = DelayedInitSubsystem.a(() => source, n => { inits++; return F.some(n * 2); }, "doubler", Log.defaultLogger, analytics);

    Assert.Equal(F.none<int>(), subsystem.tryInit());
    source = F.some(21);
    Assert.Equal(F.some(42), subsystem.tryInit());
    Assert.Equal(F.some(42), subsystem.tryInit());
    Assert.Equal((1, F.some(42)), (inits, subsystem.future.value));
    Assert.Equal(
      new[] { AE_Subsystem.Kind.NoSource, AE_Subsystem.Kind.Success },
      analytics.events.Cast<AE_Subsystem>().Select(e => e.kind)
    );
  }

  [Fact]
  public void aSubsystemThatFailsToInitIsReportedAndTriedAgain() {
    var attempt = 0;
    var analytics = new Recorded();
    var subsystem = DelayedInitSubsystem.a(() => F.some(1), _ => {
      attempt++;
      if (attempt == 1) throw new InvalidOperationException("no network");
      return attempt == 2 ? F.none<string>() : F.some("ready");
    }, "ads", Log.defaultLogger, analytics);

    subsystem.tryInit();
    subsystem.tryInit();
    Assert.False(subsystem.future.isCompleted);
    Assert.Equal(F.some("ready"), subsystem.tryInit());
    Assert.Equal(
      new[] { AE_Subsystem.Kind.Error, AE_Subsystem.Kind.MapperNone, AE_Subsystem.Kind.Success },
      analytics.events.Cast<AE_Subsystem>().Select(e => e.kind)
    );
  }

  [Fact]
  public void geocodingAnswersNoCountryWithinTheLoadersLimit() {
    var geocoded = LORVARELGeocoder.instance.geocode().timeout(Duration.fromSeconds(0.5f), TimeContext.realTime);
    EngineLoop.runFor(0.5f);
    Assert.Equal(F.some(F.none<GeocodeResult>()), geocoded.value.map(e => e.rightValue.flatten()));
  }
}

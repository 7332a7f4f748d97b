/*
 * Exercises the framework's network services against a local HttpListener on the loopback address.
 * The listener serves files from tests/data and keeps the body of every POST it receives. Futures,
 * timeouts and ad callbacks here progress as the test steps EngineLoop, either frame by frame
 * through runUntil or for a set span of engine time with runFor. The tests cover config fetching
 * across several URLs, analytics fan-out and filtering, delayed subsystem init, geocoding, the
 * loader's config stage with its cache, ads and the ad waterfall, in-app purchases and sweet
 * pricing. Tests set static settings such as URLs and platform, and Dispose resets the platform
 * and store state afterwards.
 */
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
using Assets.Code.GameType;
using Assets.Code.Init;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.Services;
using com.beltelor.ObroVia.tlpiab;
using FlurrySDK;
using KidozSDK;
using PlatformStore;
using UnityEngine;
using Xunit;

/// <summary>The framework's services: config fetching, analytics, sub-systems. Servers are stand-ins on this machine.</summary>
public class ServicesTests : EngineTest {
  /// <summary>The config and crunchy servers: serves tests/data, keeps what is posted to it.</summary>
  internal class Server : IDisposable {
    /// <summary>
    /// [CallerFilePath] is filled in at compile time with this source file's path, so the data
    /// folder is found beside the test sources whatever the working directory is.
    /// </summary>
    internal static string dataDir([CallerFilePath] string file = "") => Path.Combine(Path.GetDirectoryName(file), "data");

    /// <summary>
    /// Binding to port 0 makes the OS choose an unused port; the listener is stopped at once,
    /// leaving the port closed and free for the caller to use.
    /// </summary>
    public static int freePort() {
      var l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      var port = ((IPEndPoint) l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    readonly HttpListener listener = new HttpListener();
    public readonly Url url;
    readonly string root;
    /// <summary>
    /// A concurrent queue because answer runs on thread-pool threads while the test thread reads
    /// it.
    /// </summary>
    public readonly ConcurrentQueue<string> posts = new ConcurrentQueue<string>();
    /// <summary>
    /// Read on every request rather than in the constructor, so setting it through an object
    /// initializer after listening has begun still delays every answer.
    /// </summary>
    public int delayMs;

    /// <summary>
    /// A port of 0 means pick a free one; root is a subfolder of the data directory that request
    /// paths are resolved under.
    /// </summary>
    public Server(int port = 0, string root = "") {
      url = new Url($"http://127.0.0.1:{(port == 0 ? freePort() : port)}/");
      this.root = root;
      // HttpListener prefixes must end with a slash, which the url built above has.
      listener.Prefixes.Add(url);
      listener.Start();
      // The accept loop hands each context to answer without awaiting it, so a delayed answer does
      // not hold up later requests; closing the listener in Dispose ends the loop.
      Task.Run(async () => {
        while (listener.IsListening) answer(await listener.GetContextAsync());
      });
    }

    /// <summary>
    /// Maps the request path onto the data folder, e.g. with root "" a GET of /geocode reads
    /// data/geocode, while with root "config" /config/x.json reads data/config/config/x.json.
    /// </summary>
    async void answer(HttpListenerContext ctx) {
      await Task.Delay(delayMs);
      var file = Path.Combine(dataDir(), root, ctx.Request.Url.AbsolutePath.TrimStart('/'));
      // answer is async void, so nothing awaits it; the filter below swallows listener errors,
      // such as a response closed after Dispose while delayMs was still running.
      try {
        var post = ctx.Request.HttpMethod == "POST";
        // The body is queued before the response is sent, so a test that sees the answer also sees
        // the post.
        if (post) posts.Enqueue(new StreamReader(ctx.Request.InputStream).ReadToEnd());
        if (file.EndsWith(".json")) ctx.Response.ContentType = "application/json";
        // A found file is sent with the default 200; a POST without a file gets an empty 200 so
        // posting endpoints need no file, and a GET without one gets 404.
        if (File.Exists(file)) ctx.Response.OutputStream.Write(File.ReadAllBytes(file));
        else if (!post) ctx.Response.StatusCode = 404;
        ctx.Response.Close();
      }
      catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { }
    }

    /// <summary>
    /// Closing the listener ends the accept loop and makes answers still pending fail into the
    /// catch in answer.
    /// </summary>
    public void Dispose() => listener.Close();
  }

  /// <summary>
  /// Analytics sink that keeps each reported event in order, so tests can check which kinds were
  /// reported and in what sequence.
  /// </summary>
  internal class Recorded : LORVARELAnalytics {
    public readonly List<IAnalyticsEvent> events = new List<IAnalyticsEvent>();
    public void report(IAnalyticsEvent evt) => events.Add(evt);
  }

  /// <summary>
  /// Steps the engine one frame at a time, sleeping 1 ms so network threads get time, until done
  /// holds or ten seconds pass; on timeout it returns quietly and the assertion after it fails.
  /// </summary>
  internal static void runUntil(Func<bool> done) {
    var time = Stopwatch.StartNew();
    while (!done() && time.Elapsed.TotalSeconds < 10) { EngineLoop.frame(); Thread.Sleep(1); }
  }

  /// <summary>
  /// Wraps the URLs, tried in the given order, with the boolean flag false; the first test's second
  /// fetch is the one that passes true.
  /// </summary>
  static LORVARELConfigFetcherUrls urls(params Url[] urls) => new LORVARELConfigFetcherUrls(urls.ToImmutableArray(), false);
  /// <summary>
  /// A port that was free when picked and has no listener, so requests there fail to connect; tests
  /// use it as an address no server answers.
  /// </summary>
  static readonly Url nobody = new Url($"http://127.0.0.1:{Server.freePort()}/");

  [Fact]
  public void aConfigIsFetchedFromTheFirstServerThatAnswersWithTheDevicesDetails() {
    using (var server = new Server()) {
      // The first URL goes to nobody, so the fetch must fall through to the second; the fetchUrl
      // on the result shows which one answered.
      var fetched = LORVARELConfigFetcher.instance.fetch(
        new CfgVer("game-common-1"), F.some(new GeocodeResult("LT")), Duration.fromSeconds(60),
        urls(nobody + new Url("config/game-common.json"), server.url + new Url("config/game-common.json")),
        F.some(new Age(5)), Log.defaultLogger
      );
      runUntil(() => fetched.isCompleted);

      var cfg = fetched.value.get.rightOrThrow;
      Assert.Equal(new CfgVer("game-common-1"), cfg.version);
      // The query carries version, then country and age when given: CfgVer game-common-1, LT and
      // age 5 give ?version=game-common-1&country=LT&age=5.
      Assert.Equal($"{server.url}config/game-common.json?version=game-common-1&country=LT&age=5", cfg.configJson.urls.fetchUrl.AbsoluteUri);
      // Parses game.target-fps from the served JSON as a uint, proving the body came through and
      // not just the status.
      Assert.Equal(30u, LORVARELConfigCreator.apply(cfg.configJson, Config.configPathedParser("game.target-fps", Config.uintParser), null).rightOrThrow);

      // With the flag true and a geocode URL listed first, the result still comes from the config
      // URL, and with no country or age only the version is in the query.
      var checkedHeaders = LORVARELConfigFetcher.instance.fetch(
        new CfgVer("1"), F.none<GeocodeResult>(), Duration.fromSeconds(60), new LORVARELConfigFetcherUrls(
          ImmutableArray.Create(server.url + new Url("geocode"), server.url + new Url("config/game-common.json")), true
        ), F.none<Age>(), Log.defaultLogger
      );
      runUntil(() => checkedHeaders.isCompleted);
      Assert.Equal($"{server.url}config/game-common.json?version=1", checkedHeaders.value.get.rightOrThrow.configJson.urls.fetchUrl.AbsoluteUri);
    }
  }

  [Fact]
  public void aFetchFailsWhenNoServerAnswersAndInTimeWhenTheServerIsTooSlow() {
    // Both URLs are unreachable; the Left result holds one error per URL tried, here 2.
    var down = LORVARELConfigFetcher.instance.fetch(
      new CfgVer("1"), F.none<GeocodeResult>(), Duration.fromSeconds(60), urls(nobody, nobody), F.none<Age>(), Log.defaultLogger
    );
    runUntil(() => down.isCompleted);
    Assert.Equal(2, down.value.get.leftOrThrow.errors.Count);

    // The server waits 3 s before answering while this fetch allows only 1 s.
    using (var server = new Server { delayMs = 3000 }) {
      var slow = LORVARELConfigFetcher.instance.fetch(
        new CfgVer("1"), F.none<GeocodeResult>(), Duration.fromSeconds(1), urls(server.url + new Url("config/game-common.json")),
        F.none<Age>(), Log.defaultLogger
      );
      // After 0.9 s of engine time the 1 s timeout hasn't fired; 0.2 s more crosses it, so the
      // fetch fails with a no-answer error long before the server would reply.
      EngineLoop.runFor(0.9f);
      Assert.False(slow.isCompleted);
      EngineLoop.runFor(0.2f);
      Assert.Contains("no answer", slow.value.get.leftOrThrow.ToString());
    }
  }

  [Fact]
  public void anEventReachesEachAnalyticsServiceInItsForm() {
    using (var server = new Server()) {
      // Points crunchy at the local server so the posted event can be read back from posts.
      LORVARELSettings.crunchyUrl = server.url + new Url("crunchy");
      var analytics = ObroViaAnalytics.stack(
        F.some(new GeocodeResult("LT")), Future.successful(F.some("PacketZoom")), new LORVARELAnalyticsSettings(), Log.defaultLogger
      );
      analytics.report(new AE_LinkClicked("https://example/rate"));

      // The GA, Firebase and Flurry recorders are checked straight after report, with no frames
      // run; only crunchy goes over HTTP and is waited for below.
      Assert.Equal(new GAEvent("link_clicked", "https://example/rate"), GAClient.sent.Last());
      // Firebase parameter values are a three-way union; the fold keeps the string branch and maps
      // the other two to "".
      Assert.Equal(("link_clicked", "https://example/rate"), (FirebaseAnalytics.logged.Last()._1, FirebaseAnalytics.logged.Last()._2["url"].fold(s => s, l => "", d => "")));
      Assert.Equal(("link_clicked", "https://example/rate"), (Flurry.logged.Last().Key, Flurry.logged.Last().Value["url"]));
      runUntil(() => server.posts.Count > 0);
      // The crunchy body is form-encoded; it uses its own event name "link", the country from the
      // geocode, the experiment from the future passed to stack, and nests the url as data[url].
      var crunchy = HttpUtility.ParseQueryString(server.posts.Single());
      Assert.Equal(
        ("link", "LT", "PacketZoom", "https://example/rate", ObroViaAnalytics.clientId.value),
        (crunchy["event"], crunchy["country"], crunchy["experiment"], crunchy["data[url]"], crunchy["client_id"])
      );
    }
  }

  [Fact]
  public void theWhitelistKeepsOtherEventsFromGoogleAnalyticsOnly() {
    // Only on_trigger is on the whitelist.
    var settings = new LORVARELAnalyticsSettings { eventWhitelist = F.some(new AnalyticsEventWhitelist(ImmutableHashSet.Create("on_trigger"))) };
    var analytics = ObroViaAnalytics.stack(F.none<GeocodeResult>(), Future.successful(F.none<string>()), settings, Log.defaultLogger);
    // GAClient and Flurry keep their records in static lists, so they are cleared to hold only
    // this test's events.
    GAClient.sent.Clear();
    Flurry.logged.Clear();

    analytics.report(new AE_OnTrigger("jump", "rock"));
    analytics.report(new AE_RVWatchedForWorld("Jungle"));
    analytics.report(new AE_ScreenView("Start"));

    // GA gets the whitelisted event and the screen view, sent as an app view, but not the
    // rewarded-video event, while Flurry still logs all three.
    Assert.Equal(new object[] { new GAEvent("on_trigger", "jump", "rock"), new GAAppView("Start") }, GAClient.sent);
    Assert.Equal(3, Flurry.logged.Count);
  }

  [Fact]
  public void aDelayedSubsystemInitsOnceWhenItsSourceArrives() {
    // The lambda captures source, so assigning it later changes what the next tryInit sees.
    var source = F.none<int>();
    var inits = 0;
    var analytics = new Recorded();
    var subsystem = DelayedInitSubsystem.a(() => source, n => { inits++; return F.some(n * 2); }, "doubler", Log.defaultLogger, analytics);

    // With no source yet, tryInit returns none and reports NoSource without calling the mapper.
    Assert.Equal(F.none<int>(), subsystem.tryInit());
    source = F.some(21);
    // Once source holds 21 the mapper runs and the result is 21 * 2 = 42.
    Assert.Equal(F.some(42), subsystem.tryInit());
    // A later call returns the stored 42 without running the mapper again, so inits stays 1 and no
    // third event is reported.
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
    // Attempt 1 throws, attempt 2 maps to none and attempt 3 gives "ready", so each failure kind
    // is seen once before success.
    var subsystem = DelayedInitSubsystem.a(() => F.some(1), _ => {
      attempt++;
      if (attempt == 1) throw new InvalidOperationException("no network");
      return attempt == 2 ? F.none<string>() : F.some("ready");
    }, "ads", Log.defaultLogger, analytics);

    subsystem.tryInit();
    subsystem.tryInit();
    // Neither a thrown mapper nor a none result completes the future; each leaves the subsystem to
    // be tried again.
    Assert.False(subsystem.future.isCompleted);
    Assert.Equal(F.some("ready"), subsystem.tryInit());
    Assert.Equal(
      new[] { AE_Subsystem.Kind.Error, AE_Subsystem.Kind.MapperNone, AE_Subsystem.Kind.Success },
      analytics.events.Cast<AE_Subsystem>().Select(e => e.kind)
    );
  }

  [Fact]
  public void geocodingAsksTheServerForTheCountryAndHasNoneWithoutIt() {
    // Sets the static geocoder URL and waits for the geocode, so each call here uses a fresh URL.
    Option<GeocodeResult> geocode(Url url) {
      LORVARELSettings.geocoderUrl = url;
      var geocoded = LORVARELGeocoder.instance.geocode();
      runUntil(() => geocoded.isCompleted);
      return geocoded.value.get;
    }
    // The served geocode answer yields country IN.
    using (var server = new Server()) Assert.Equal(F.some(new GeocodeResult("IN")), geocode(server.url + new Url("geocode")));
    // With nothing listening the result is none rather than an error.
    Assert.Equal(F.none<GeocodeResult>(), geocode(nobody + new Url("geocode")));
  }

  /// <summary>
  /// Undoes the static state that startAds and the store tests change, so the next test starts from
  /// the defaults; base.Dispose runs last.
  /// </summary>
  public override void Dispose() {
    Application.platform = RuntimePlatform.LinuxPlayer;
    Store.paying = false;
    Store.owned.Clear();
    base.Dispose();
  }

  /// <summary>
  /// e.g. configUrl(s, "obrovia") is s followed by config/obrovia.json.
  /// </summary>
  static Url configUrl(Url server, string file) => server + new Url($"config/{file}.json");

  [Fact]
  public void theLoadersConfigStageUsesServedConfigsThenTheCachedCopyThenTheDefaults() {
    // The cache folder is deleted first so the first load can only come from the network and not
    // from files left by earlier runs.
    var cacheDir = Path.Combine(Application.persistentDataPath, "cache");
    if (Directory.Exists(cacheDir)) Directory.Delete(cacheDir, true);
    var analytics = new Recorded();
    // Runs the config stage against one server and returns the game-common target fps and whether
    // the framework config was read with its rate link.
    Func<Url, Tpl<uint, bool>> load = server => {
      var stage = ObroViaLoader.startFetchConfigs(
        new ImmediateConfigsData<ImmediateConfigData>(
          F.some(new ImmediateConfigData("game-common", urls(configUrl(server, "game-common")), new CfgVer("1"))),
          F.none<ImmediateConfigData>()
        ),
        F.none<LORVARELConfigFetcherUrls>(), F.none<GeocodeResult>(), F.none<Age>(), F.some(urls(configUrl(server, "obrovia"))),
        analytics, Log.defaultLogger
      );
      // Waits until both the game-common fetch and the framework config fetch have completed.
      runUntil(() => stage.immediateCfgsData.gameCommon.get.future.isCompleted && stage.obroViaConfigJsonF.isCompleted);
      // 60 is the target fps to fall back on when no game-common config can be had from network or
      // cache.
      var parsed = stage.parseConfigs(
        Config.configPathedParser("game.target-fps", Config.uintParser), 60u, Config.constantParser(0), 0, "bundle",
        analytics, Log.defaultLogger, F.none<FallbackAdsCfg>()
      );
      return F.t(parsed.immediateConfigs.gameCommon, parsed.lorvarelCfgSubsystem.tryInit().exists(c => c.links.rate == "market://rate"));
    };
    // Keeps only kinds from InitFromNet upward, so this relies on the order of the Kind enum.
    Func<AE_Loader_Config.Kind[]> inits = () => analytics.events.OfType<AE_Loader_Config>()
      .Where(e => e.kind >= AE_Loader_Config.Kind.InitFromNet).Select(e => e.kind).ToArray();

    // Served configs give 30 fps and the rate link, one InitFromNet each for game-common and the
    // framework config.
    using (var server = new Server()) Assert.Equal(F.t(30u, true), load(server.url));
    Assert.Equal(new[] { AE_Loader_Config.Kind.InitFromNet, AE_Loader_Config.Kind.InitFromNet }, inits());
    analytics.events.Clear();
    // With the server gone both configs come from the cache written by the load before.
    Assert.Equal(F.t(30u, true), load(nobody));
    Assert.Equal(new[] { AE_Loader_Config.Kind.InitFromCache, AE_Loader_Config.Kind.InitFromCache }, inits());
    // Without the cache the defaults apply: 60 fps and no framework config.
    Directory.Delete(cacheDir, true);
    Assert.Equal(F.t(60u, false), load(nobody));
  }

  /// <summary>
  /// Switches the platform to Android before initializing; Dispose sets it back.
  /// </summary>
  internal static LORVARELAds startAds(LORVARELAnalytics analytics, bool somethingEverPurchased = false) {
    Application.platform = RuntimePlatform.Android;
    return LORVARELAdsInitializer.initialize(
      AdsTests.cfg, analytics, F.none<ITiming>(), Log.defaultLogger, somethingEverPurchased,
      new AdTargetingData(F.none<Age>(), F.none<Gender>()), F.none<LORVARELAds>()
    );
  }

  [Fact]
  public void theFirstNetworkWithAnAdShowsTheInterstitialAfterOneWithoutIsSkipped() {
    var analytics = new Recorded();
    var ads = startAds(analytics);
    // One frame lets the ads start loading an interstitial.
    EngineLoop.frame();
    Assert.True(ads.interstitialLoading.value);
    // The Kidoz callback marks its interstitial as ready.
    Kidoz.interstitialReady("");

    Assert.Equal(F.some(AdNetwork.Kidoz), ads.showInterstitial("Level finished"));
    // The open callback is what produces the Shown displayed event checked below.
    Kidoz.interstitialOpen("");
    Assert.Equal(
      F.t(F.some(AdNetwork.Kidoz), AdEvent.Shown),
      F.t(analytics.events.OfType<AE_LORVARELAds_TryShowAd>().Single().filledWith, analytics.events.OfType<AE_LORVARELAds_InterstitialDisplayed>().Single().evt)
    );
    // The shown interstitial isn't ready again straight away, so a second show returns none.
    Assert.Equal(F.none<AdNetwork>(), ads.showInterstitial("Level finished"));
  }

  [Fact]
  public void aRewardedAdCompletesWatchedOrNotWatched() {
    var ads = startAds(new Recorded());
    // The ready callback is repeated each frame until the ads report a rewarded ad available.
    runUntil(() => { Kidoz.rewardedReady(""); return ads.rewardedAdAvailable.value; });
    var watched = ads.showRewarded("Car select").get.videoWatched;
    // The done callback completes videoWatched with true, and availability drops once the ad is
    // shown.
    Kidoz.onRewardedDone("");
    Assert.False(ads.rewardedAdAvailable.value);

    // Lets 30 s of engine time pass before waiting for the next rewarded ad.
    EngineLoop.runFor(30);
    runUntil(() => { Kidoz.rewardedReady(""); return ads.rewardedAdAvailable.value; });
    var skipped = ads.showRewarded("Car select").get.videoWatched;
    // Closing without the done callback completes videoWatched with false.
    Kidoz.rewardedClose("");
    Assert.Equal(F.t(F.some(true), F.some(false)), F.t(watched.value, skipped.value));
  }

  [Fact]
  public void aBannerShowsOnceLoadedUntilHiddenAndNoneAfterTheAdsAreStopped() {
    var ads = startAds(new Recorded());
    // No banner has loaded yet, so nothing shows.
    Assert.Equal(F.none<AdNetwork>(), ads.showBanner("Start"));
    // The show request above is remembered, so the banner shows as soon as it is ready.
    Kidoz.bannerReady("");
    Assert.Equal(F.some(AdNetwork.Kidoz), ads.bannerShowing.value);
    ads.hideBanner();
    Assert.Equal(F.none<AdNetwork>(), ads.bannerShowing.value);
    // The loaded banner stays available after hiding, so showing it again works at once.
    Assert.Equal(F.some(AdNetwork.Kidoz), ads.showBanner("World select"));

    // After suicide the ads neither keep the banner showing nor show a new one.
    ads.suicide();
    Assert.Equal(F.t(F.none<AdNetwork>(), F.none<AdNetwork>()), F.t(ads.bannerShowing.value, ads.showBanner("Start")));
  }

  [Fact]
  public void aNetworkSilentPastTheFetchTimeoutIsSkippedAndTheWalkStartsOverNoSoonerThanTheResetPeriod() {
    // Epom's load never reports anything; Kidoz pushes GotAd(7) from inside its load call, so it
    // fills at once.
    var loads = new List<AdNetwork>();
    var filling = new Subject<IAdStatus<int>>();
    var waterfall = new AdWaterfallController<int>(ImmutableList.Create(
      AdWaterfallInit.a(AdNetwork.Epom, () => loads.Add(AdNetwork.Epom), new Subject<IAdStatus<int>>()),
      AdWaterfallInit.a(AdNetwork.Kidoz, () => { loads.Add(AdNetwork.Kidoz); filling.push(AdStatus<int>.GotAd.a(7)); }, filling)
    ), new AdWaterfallControllerConfig(Duration.fromSeconds(5), Duration.fromSeconds(30)));

    waterfall.fetch();
    // At 4.9 s the walk is still waiting on Epom, so nothing is ready.
    EngineLoop.runFor(4.9f);
    Assert.True(waterfall.ready.value.isNone);
    // At 5.1 s Epom has timed out and Kidoz filled straight away.
    EngineLoop.runFor(0.2f);
    Assert.Equal(F.some(F.t(AdNetwork.Kidoz, 7)), waterfall.take());
    // Engine time since fetch is now 29.9 s, so only the two loads so far.
    EngineLoop.runFor(24.8f);
    Assert.Equal(2, loads.Count);
    // At 30.1 s the walk starts over with Epom.
    EngineLoop.runFor(0.2f);
    Assert.Equal(new[] { AdNetwork.Epom, AdNetwork.Kidoz, AdNetwork.Epom }, loads);
  }

  /// <summary>
  /// Store init data on the iOS path, shared by the purchase tests.
  /// </summary>
  static readonly TLPIAB.InitData appStore = new TLPIAB.InitData(TLPIAB.IOSInitData.instance);

  [Fact]
  public void aPurchaseOnTheUnpaidStoreFailsAndNothingIsOwned() {
    var noAds = new GameIAPs.NoAdsIAP();
    var iab = new TLPIAB(F.some(appStore), F.none<SweetPricingInitialized>());
    // billingSupported is nested options; the purchase future completes with none when the store
    // refuses payment.
    var purchase = iab.billingSupported.value.get.get.purchase(noAds);

    Assert.Equal(F.some(F.none<Purchase>()), purchase.value);
    Assert.False(iab.purchaseState(noAds).value || iab.getState(noAds).everBeenPurchased.value);
    // Without init data billing isn't supported at all.
    Assert.True(new TLPIAB(F.none<TLPIAB.InitData>(), F.none<SweetPricingInitialized>()).billingSupported.value.get.isNone);
  }

  [Fact]
  public void aPaidConsumableIsOwnedUntilConsumedAndRestoringFindsWhatTheStoreHolds() {
    // Lets store purchases succeed; Dispose turns it off again.
    Store.paying = true;
    var coins = new VirtualCurrencyIAP(new IAPListing(), new Price(99), "coins_100", 100, 0);
    var fullGame = new GameIAPs.FullGameIAP();
    var iab = new TLPIAB(F.some(appStore), F.none<SweetPricingInitialized>());

    // Buys the coins and consumes the purchase at once.
    iab.purchase(coins).value.get.get.consume();
    // After consuming, the coins aren't owned, yet everBeenPurchased stays true.
    Assert.Equal(F.t(false, true), F.t(iab.purchaseState(coins).value, iab.getState(coins).everBeenPurchased.value));
    Assert.False(iab.purchaseState(fullGame).value);
    // Puts the full game on the store's owned list, which restorePurchases then reads.
    Store.owned.Add(fullGame.uniqueId);
    iab.restorePurchases();
    Assert.True(iab.purchaseState(fullGame).value);
  }

  [Fact]
  public void sweetPricingFetchesThePlayersVariantAndTellsItsServerOfStoreViewsWithThePrices() {
    using (var server = new Server()) {
      LORVARELSettings.sweetPricingUrl = server.url + new Url("sweet-pricing/");
      // The dictionary entries, here country LT, are sent along with the app key.
      var agent = SweetPricing.create(Log.defaultLogger, new AppKey("app"), new Dictionary<string, string> { { "country", "LT" } });
      // The served answer names variant B.
      var variant = agent.fetch(new StoreId("itunes"));
      runUntil(() => variant.isCompleted);
      Assert.Equal("B", variant.value.get.name);

      var iaps = new IAP[] { new GameIAPs.NoAdsIAP(), new GameIAPs.FullGameIAP() };
      new TLPIAB(F.some(appStore), F.some(new SweetPricingInitialized(agent, variant.value.get, iaps.toSweetPricingProperties(variant.value.get))))
        .trackStoreView();
      // Two posts come in order: the variant fetch, then the store view with each IAP's price
      // under variant B.
      runUntil(() => server.posts.Count == 2);
      Assert.Equal(
        new[] { "app_key=app&country=LT&store_id=itunes", "app_key=app&no_ads=149&all_content=599&variant=B&event=store_view" },
        server.posts
      );
    }
  }
}

/*
 * Runs each ad network adapter against a played Android device and checks how the SDK's callbacks
 * become waterfall statuses, ad events, rewards and other signals. The constructor sets the
 * platform to Android and installs a device handler. That handler records every Java call in calls
 * and answers it from answer, or else with a new AndroidJavaObject named after the method. A test
 * starts a provider from the shared config and subscribes to a waterfall's statuses. It then plays
 * the SDK by invoking the listener proxies the adapter handed to Java, sending messages to a
 * callbacks object, or calling the static Kidoz callbacks. Dispose puts back the platform and the
 * static fields the tests change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;
using KidozSDK;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

/// <summary>Each network through its adapter; the test plays the device and sends the SDK's events.</summary>
public class AdsTests : EngineTest {
  /// <summary>
  /// Turns the parsed framework config into a LORVARELConfig with no geocode result, no fallback
  /// ads settings and a null last argument; the tests read only parts that come from the JSON.
  /// </summary>
  static readonly Config.Parser<LORVARELConfig> parser = Config.configParser.map(
    c => new LORVARELConfig(c, Option<com.beltelor.ObroVia.Data.GeocodeResult>.None, Option<FallbackAdsCfg>.None, null)
  );

  static readonly string json = File.ReadAllText(Path.Combine(ServicesTests.Server.dataDir(), "config/obrovia.json"));
  /// <summary>
  /// Parsed once for the whole class; rightValue.get is taken without a check, so the test data
  /// file must parse to a Right.
  /// </summary>
  internal static readonly LORVARELConfig cfg = Config.parse(json, parser).rightValue.get;

  /// <summary>
  /// Every Java call in the order made, as (target object, method or field name, arguments);
  /// listener, callsOn and the asserts search it.
  /// </summary>
  readonly List<Tpl<AndroidJavaObject, string, object[]>> calls = new List<Tpl<AndroidJavaObject, string, object[]>>();
  /// <summary>
  /// What the played device returns for a method name. Null falls back to a new AndroidJavaObject.
  /// Because the stub gives default(T) when the answer is not a T, a Call&lt;bool&gt; then reads
  /// false.
  /// </summary>
  Fn<string, object> answer = _ => null;

  public AdsTests() {
    Application.platform = RuntimePlatform.Android;
    // A static hook, so Dispose has to clear it; falling back to an object rather than null means
    // a Call<AndroidJavaObject> never gives null.
    AndroidJavaObject.device = (target, method, args) => {
      calls.Add(F.t(target, method, args));
      return answer(method) ?? new AndroidJavaObject(method, args);
    };
  }

  /// <summary>
  /// Undoes what the constructor and single tests set on static state, so later tests see the Linux
  /// platform, no device, no test fill and a rewarded status of zero.
  /// </summary>
  public override void Dispose() {
    Application.platform = RuntimePlatform.LinuxPlayer;
    AndroidJavaObject.device = null;
    Advertisement.testFill = false;
    Kidoz.showRewardedStatus = 0;
    base.Dispose();
  }

  /// <summary>
  /// Starts a provider for age 7, female targeting; .get expects the factory to return a provider
  /// on the current platform, which networksStartOnlyOnTheirPlatforms shows is not always so.
  /// </summary>
  static AdNetworkProvider.Provider init(AdNetworkProvider.IFactory factory) => factory.init(new AdNetworkProvider.InitData(
    cfg, new AdNetworkProvider.InitDeps(new AdTargetingData(new Age(7).some(), Gender.Female.some()))
  )).get;

  /// <summary>
  /// Subscribes before the test loads anything, so the list holds every status the waterfall
  /// reports, in order; tests index it from the start or take the last.
  /// </summary>
  static List<IAdStatus<A>> statuses<A>(AdWaterfallInit<A> waterfall) {
    var list = new List<IAdStatus<A>>();
    waterfall.status.subscribe(list.Add);
    return list;
  }

  /// <summary>
  /// The value of the latest status, which must be a got-ad status.
  /// </summary>
  static A gotAd<A>(List<IAdStatus<A>> statuses) => statuses.Last().gotAdValue().get;

  /// <summary>
  /// Shows the latest loaded interstitial and gathers the AdEvents it reports, in order, as the
  /// played SDK sends them.
  /// </summary>
  static List<AdEvent> show(List<IAdStatus<ShowInterstitialFn>> statuses) {
    var events = new List<AdEvent>();
    gotAd(statuses).show(events.Add);
    return events;
  }

  /// <summary>The listener handed to the Java object that last got this call.</summary>
  L listener<L>(string method) {
    // Takes the newest call of that method, then looks in its arguments and after them in the
    // constructor arguments of the object it went to, keeping the last of type L. This finds a
    // listener given to a Java constructor as well as one passed with the call.
    var call = calls.Last(c => c._2 == method);
    return call._3.Concat(call._1.args).OfType<L>().Last();
  }

  /// <summary>
  /// Names of the calls, in order, made on Java objects created with that class name; objects that
  /// a Java call returned carry the method's name instead.
  /// </summary>
  List<string> callsOn(string className) => calls.Where(c => c._1.className == className).Select(c => c._2).ToList();

  static void java(AndroidJavaProxy listener, string method, params object[] args) {
    // Plays a Java callback on the proxy, which dispatches by name and argument count, then runs
    // one engine frame before the test goes on.
    listener.Invoke(method, args);
    EngineLoop.frame();
  }

  [Fact]
  public void theFrameworkConfigParsesIntoEachPartsSettings() {
    // Spot checks across the config's sections that links, enums, ids, sizes and nested settings
    // all come through.
    Assert.Equal("market://rate", cfg.links.rate);
    Assert.Equal(BannerCfg.Type.Bottom, cfg.banner.type);
    Assert.Equal(AdNetwork.Kidoz, cfg.offerwalls.randomType.get);
    Assert.Equal(1474923417744, cfg.inMobi.bannerPlacementId);
    Assert.Equal(new Size(728, 90), cfg.inMobi.bottomBannerSize);
    Assert.Equal(AmazonAdSize.SIZE_320x50, cfg.amazon.bannerSize);
    Assert.Equal(InneractiveInterstitialSkip.Mode.MinTime, cfg.inneractive.skipMode);
    Assert.Equal(new KidozCfg.SdkButton(Kidoz.PANEL_TYPE.BOTTOM, Kidoz.HANDLE_POSITION.END), cfg.kidoz.sdkButton);
    Assert.Equal(OfferwallMoreExpensiveThanBanner.Yes, cfg.kidoz.moreExpensiveThanBanner);
    Assert.Equal("r", cfg.loopMe._8.rewardedAppKey);
    Assert.Equal("rewardedVideo", cfg.unityAds.incZoneId);

    const string loopMe = ", {\"banner-app-key\": \"b\", \"interstitial-app-key\": \"i\", \"rewarded-app-key\": \"r\"}";
    // Renaming a required key, or dropping the last entry of the LoopMe list, must make the whole
    // parse fail.
    Assert.True(Config.parse(json.Replace("\"sdk-key\"", "\"key\""), parser).isLeft);
    Assert.True(Config.parse(json.Replace(loopMe + "]", "]"), parser).isLeft);
  }

  [Fact]
  public void networksStartOnlyOnTheirPlatforms() {
    // On Linux the UnityAdsAdNet factory gives no provider, and on iPhone the KidozAdNet one gives
    // none. UnityAdsAdNet still starts on iPhone, but with no banners and no offerwall.
    Application.platform = RuntimePlatform.LinuxPlayer;
    Assert.True(UnityAdsAdNet.factory.init(default(AdNetworkProvider.InitData)).isNone);
    Application.platform = RuntimePlatform.IPhonePlayer;
    Assert.True(KidozAdNet.factory.init(default(AdNetworkProvider.InitData)).isNone);
    var unityAds = init(UnityAdsAdNet.factory);
    Assert.True(unityAds.createBannerFns.isNone && unityAds.createOfferwall.isNone);
  }

  [Fact]
  public void unityAdsHasNoFillUntilTheSdkIsReadyThenShowsAndRewards() {
    var provider = init(UnityAdsAdNet.factory);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var rewarded = provider.createRewardedFns.get().waterfall;
    var interstitials = statuses(interstitial);
    var rewards = statuses(rewarded);
    // Without test fill, the first 5.1 s bring exactly one status, and that is no ad.
    EngineLoop.runFor(5.1f);
    Assert.True(interstitials.Single().isNoAd());

    // Once the SDK has fill, a got-ad arrives within another 5 s. The rewarded waterfall already
    // has one, and load adds a second. Calling that ad yields true.
    Advertisement.testFill = true;
    EngineLoop.runFor(5);
    Assert.True(interstitials.Last().isGotAd());
    rewarded.load();
    Assert.Equal(2, rewards.Count(s => s.isGotAd()));
    Assert.True(gotAd(rewards)().value.get);
  }

  [Fact]
  public void appLovinEventsBecomeLoadResultsAdEventsAndRewards() {
    var provider = init(AppLovinAdNet.factory);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var rewarded = provider.createRewardedFns.get().waterfall;
    var interstitials = statuses(interstitial);
    var rewards = statuses(rewarded);
    // AppLovinAdNet takes its SDK events as Unity messages to this object, one string each.
    var callbacks = GameObject.Find("applovin callbacks");
    Act<string> send = evt => EngineLoop.send(callbacks, "onAppLovinEventReceived", evt);

    // Loading before the SDK reports anything gives a single no-ad status after a frame.
    interstitial.load();
    EngineLoop.frame();
    Assert.True(interstitials.Single().isNoAd());
    // LOADEDINTER makes an ad available; DISPLAYEDINTER and HIDDENINTER become Shown and Closed.
    send("LOADEDINTER");
    var events = show(interstitials);
    send("DISPLAYEDINTER");
    send("HIDDENINTER");
    Assert.Equal(new[] { AdEvent.Shown, AdEvent.Closed }, events);

    // A reward approved after the user closed early still counts as not watched.
    send("LOADEDREWARDED");
    var watched = gotAd(rewards)();
    send("USERCLOSEDEARLY");
    send("REWARDAPPROVED");
    Assert.False(watched.value.get);

    // The pipe-separated info event is split into its amount and currency, here 5 and coins.
    var info = F.none<Tpl<int, string>>();
    callbacks.GetComponent<AppLovinCallbacks>().onRewardInfoApproved += (amount, currency) => info = F.t(amount, currency).some();
    send("REWARDINFOAPPROVED|5|coins");
    Assert.Equal(F.t(5, "coins"), info.get);
  }

  [Fact]
  public void kidozEventsBecomeLoadResultsAdEventsRewardsAndAnOfferwall() {
    var provider = init(KidozAdNet.factory);
    var interstitials = statuses(provider.createInterstitialFns.get().waterfall);
    var rewarded = provider.createRewardedFns.get().waterfall;
    var rewards = statuses(rewarded);
    var banner = provider.createBannerFns.get(BannerCfg.Type.Top).waterfall;
    var banners = statuses(banner);

    // Before any ready callback, and a frame after load, banner and rewarded both report no ad.
    // The Kidoz callbacks below are static calls with no frame after them.
    banner.load();
    rewarded.load();
    EngineLoop.frame();
    Assert.True(banners.Single().isNoAd() && rewards.Single().isNoAd());
    Kidoz.interstitialReady("");
    var events = show(interstitials);
    Kidoz.interstitialOpen("");
    Kidoz.interstitialClose("");
    Assert.Equal(new[] { AdEvent.Shown, AdEvent.Closed }, events);
    Kidoz.rewardedReady("");
    var watched = gotAd(rewards)();
    Kidoz.onRewardedDone("");
    Assert.True(watched.value.get);
    // A showRewardedStatus of -1 makes the next rewarded show come back as not watched.
    Kidoz.showRewardedStatus = -1;
    Assert.False(gotAd(rewards)().value.get);

    // By panel ready, the offerwall has reported Start then Done, and it carries the price flag
    // set in the config.
    var reports = new List<AdFetchReportState>();
    var offerwall = provider.createOfferwall.get((net, state) => reports.Add(state));
    Kidoz.panelReady("");
    Assert.Equal(new[] { AdFetchReportState.Start, AdFetchReportState.Done }, reports);
    Assert.Equal(OfferwallMoreExpensiveThanBanner.Yes, offerwall.moreExpensiveThanBanner);
  }

  [Fact]
  public void inneractiveListenerCallsBecomeLoadResultsAdEventsAndUiInputSignals() {
    var provider = init(InneractiveAdNet.factory);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);

    interstitial.load();
    // The listener is the one passed with the adapter's load call; failed(0) gives no ad, and
    // loaded gives one.
    var l = listener<InneractiveInterstitialAdListener>("load");
    java(l, "failed", 0);
    Assert.True(interstitials.Single().isNoAd());
    java(l, "loaded");
    var events = show(interstitials);
    java(l, "shown");
    java(l, "clicked");
    java(l, "dismissed");
    Assert.Equal(new[] { AdEvent.Shown, AdEvent.Clicked, AdEvent.Closed }, events);

    // The banner listener travels with createBanner; while the banner is expanded, the provider's
    // disableUiInput signal is true.
    provider.createBannerFns.get(BannerCfg.Type.Top);
    var bannerListener = listener<InneractiveBannerAdListener>("createBanner");
    java(bannerListener, "expanded");
    Assert.True(provider.signals.disableUiInput.value);
    java(bannerListener, "collapsed");
    Assert.False(provider.signals.disableUiInput.value);
  }

  [Fact]
  public void amazonPreloadsItsBannerAndReportsLoadedAndExpiredAds() {
    var provider = init(AmazonAdNet.factory);
    var banner = provider.createBannerFns.get(BannerCfg.Type.Top);
    var banners = statuses(banner.waterfall);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);
    const string bannerClass = "com.beltelor.amazon_wrapper.AmazonBanner";

    // Creating the banner functions already calls load on the Java banner. Once onAdLoaded has
    // come, the waterfall's load reports an ad with no further callback, and showing calls
    // setVisibility.
    Assert.Equal(new[] { "load" }, callsOn(bannerClass));
    java(listener<AmazonAdNet.AmazonAdListener>("load"), "onAdLoaded");
    banner.waterfall.load();
    Assert.True(banners.Last().isGotAd());
    banner.show();
    Assert.Equal(new[] { "load", "setVisibility" }, callsOn(bannerClass));

    interstitial.load();
    var l = listener<AmazonAdNet.AmazonAdListener>("load");
    java(l, "onAdLoaded");
    // Expiry is reported as a second status after the got-ad one.
    java(l, "onAdExpired");
    Assert.True(interstitials[0].isGotAd() && interstitials[1].isAdExpired());
  }

  [Fact]
  public void epomInterstitialsAreReadyAsTheSdkSaysAndBannersLiveWhileShown() {
    var provider = init(EpomAdNet.factory);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);
    var banner = provider.createBannerFns.get(BannerCfg.Type.Bottom);
    var banners = statuses(banner.waterfall);

    interstitial.load();
    var l = listener<EpomAdListener>("load");
    // onLoadingAd gives no ad while the SDK's ready call answers false, the default here, and
    // gives an ad once answer makes ready true.
    java(l, "onLoadingAd", "loading");
    Assert.True(interstitials.Single().isNoAd());
    answer = m => m == "ready" ? (object) true : null;
    java(l, "onLoadingAd", "loading");
    var events = show(interstitials);
    java(l, "onShowAdScreen");
    java(l, "onCloseAd");
    Assert.Equal(new[] { AdEvent.Shown, AdEvent.Closed }, events);

    // The banner reports an ad on load with no callback; showing calls setVisibility, and hiding
    // destroys the Java banner.
    banner.waterfall.load();
    Assert.True(banners.Single().isGotAd());
    banner.show();
    banner.hide();
    Assert.Equal(new[] { "load", "setVisibility", "destroy" }, callsOn(EpomAdNet.BANNER_CLASS));
  }

  [Fact]
  public void inLocoMediaReportsEachLoadedInterstitialOnceAndShowsThatOne() {
    var provider = init(InLocoMediaAdNet.factory);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);

    interstitial.load();
    // An error gives no ad; after the second load, the ready callback adds exactly one status.
    java(listener<InLocoMediaInterstitialListener>("loadAd"), "onAdError", null, "no fill");
    Assert.True(interstitials.Single().isNoAd());
    interstitial.load();
    var l = listener<InLocoMediaInterstitialListener>("loadAd");
    java(l, "onAdReady", (object) null);
    Assert.Equal(2, interstitials.Count);
    var events = show(interstitials);
    java(l, "onAdOpened", (object) null);
    Assert.Equal(new[] { AdEvent.Shown }, events);
    // The show call goes to the same Java object that loaded the ad.
    Assert.Same(calls.Last(c => c._2 == "loadAd")._1, calls.Last(c => c._2 == "show")._1);
  }

  [Fact]
  public void inMobiReportsNoFillAndCompletesARewardedAdWhenItsRewardActionIsDone() {
    var rewarded = init(InMobiAdNet.factory).createRewardedFns.get().waterfall;
    var rewards = statuses(rewarded);

    rewarded.load();
    var l = listener<InMobiAdListener>("load");
    // A failure then a success gives no ad, then an ad; calling the ad sends show as the latest
    // Java call.
    java(l, "onAdLoadFailed", 1, "no fill");
    java(l, "onAdLoadSucceeded");
    Assert.True(rewards[0].isNoAd() && rewards[1].isGotAd());
    var watched = gotAd(rewards)();
    Assert.Equal("show", calls.Last()._2);
    // The reward action before dismissal makes it watched; a display failure makes the next try
    // not watched.
    java(l, "onAdRewardActionCompleted");
    java(l, "onAdDismissed");
    Assert.True(watched.value.get);
    var failed = gotAd(rewards)();
    java(l, "onAdDisplayFailed");
    Assert.False(failed.value.get);
  }

  [Fact]
  public void loopMeInterstitialsExpireAndARewardedAdDismissedEarlyIsNotWatched() {
    // Uses the third LoopMe entry of the config.
    var provider = init(LoopMeAdNet.factory(AdNetwork.LoopMe3, c => c.loopMe._3));
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);
    var rewarded = provider.createRewardedFns.get().waterfall;
    var rewards = statuses(rewarded);

    interstitial.load();
    var l = listener<LoopMeAdListener>("load");
    java(l, "onAdLoadSucceeded");
    // Expiry after a load gives a second status, ad expired.
    java(l, "onAdExpire");
    Assert.True(interstitials[0].isGotAd() && interstitials[1].isAdExpired());

    rewarded.load();
    var rl = listener<LoopMeAdListener>("load");
    java(rl, "onAdLoadSucceeded");
    var watched = gotAd(rewards)();
    // A dismissal with no reward callback means not watched.
    java(rl, "onAdDismissed");
    Assert.False(watched.value.get);
  }

  [Fact]
  public void mediaBrixLoadsOnceItsApiStartedAndAnswersItsOwnZoneOnly() {
    var provider = init(MediaBrixAdNet.factory);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);
    var rewarded = provider.createRewardedFns.get().waterfall;
    var rewards = statuses(rewarded);

    interstitial.load();
    // No load reaches Java before the SDK reports onStarted and a frame has run; then a single
    // load goes out with zone-i as its second argument.
    Assert.DoesNotContain(calls, c => c._2 == "load");
    var l = listener<MediabrixEventListener>("initialize");
    java(l, "onStarted", "ok");
    EngineLoop.frame();
    Assert.Equal("zone-i", calls.Single(c => c._2 == "load")._3[1]);

    // Callbacks carry a zone: a ready zone-r reaches only the rewarded waterfall, and an
    // unavailable zone-i reaches only the interstitial one.
    java(l, "onAdReady", "zone-r");
    Assert.True(interstitials.Count == 0 && rewards.Single().isGotAd());
    java(l, "onAdUnavailable", "zone-i");
    Assert.True(interstitials.Single().isNoAd());
    var watched = gotAd(rewards)();
    java(l, "onAdRewardConfirmation", "zone-r");
    Assert.True(watched.value.get);
    java(l, "onAdReady", "zone-i");
    var events = show(interstitials);
    java(l, "onAdShown", "zone-i");
    // onAdClosed for zone-r does not touch the shown interstitial, so its events stop at Shown.
    java(l, "onAdClosed", "zone-r");
    Assert.Equal(new[] { AdEvent.Shown }, events);
  }

  [Fact]
  public void revMobInterstitialEventsAndARewardedVideoCompleted() {
    var provider = init(RevMobAdNet.factory);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);
    var rewarded = provider.createRewardedFns.get().waterfall;
    var rewards = statuses(rewarded);

    interstitial.load();
    var l = listener<RevMobAdNet.AdListener>("load");
    // Not received, then received, gives no ad, then an ad; the rewarded waterfall has its own
    // listener class.
    java(l, "onAdNotReceived", "none");
    java(l, "onAdReceived");
    Assert.True(interstitials[0].isNoAd() && interstitials[1].isGotAd());
    var events = show(interstitials);
    java(l, "onAdDisplayed");
    java(l, "onAdClicked");
    java(l, "onAdDismissed");
    Assert.Equal(new[] { AdEvent.Shown, AdEvent.Clicked, AdEvent.Closed }, events);

    rewarded.load();
    var rl = listener<RevMobAdNet.RewardedAdListener>("load");
    java(rl, "onAdReceived");
    var watched = gotAd(rewards)();
    java(rl, "onRewardedVideoCompleted");
    Assert.True(watched.value.get);
  }

  [Fact]
  public void youAppiDispatchesJavaCallsByNameAndAReadyAdNeedsNoLoad() {
    var provider = init(YouAPPiAdNet.factory);
    var interstitial = provider.createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);
    var rewarded = provider.createRewardedFns.get().waterfall;
    var rewards = statuses(rewarded);

    // Loading reports nothing until the SDK's availability callback, which maps false to no ad and
    // true to an ad.
    interstitial.load();
    Assert.Empty(interstitials);
    var l = listener<YouAPPiAdNet.InterstitialListener>("isReady");
    java(l, "onAvailabilityChanged", false);
    java(l, "onAvailabilityChanged", true);
    Assert.True(interstitials[0].isNoAd() && interstitials[1].isGotAd());
    var events = show(interstitials);
    java(l, "onCardShow");
    java(l, "onCardClick");
    java(l, "onCardClose");
    Assert.Equal(new[] { AdEvent.Shown, AdEvent.Clicked, AdEvent.Closed }, events);

    // With isReady answering true, a rewarded load gives an ad with no callback; a skip, or a card
    // close with no completion, both end not watched.
    answer = m => m == "isReady" ? (object) true : null;
    rewarded.load();
    var watched = gotAd(rewards)();
    java(listener<YouAPPiAdNet.RewardedListener>("show"), "onVideoSkipped", 3);
    Assert.False(watched.value.get);
    var closed = gotAd(rewards)();
    java(listener<YouAPPiAdNet.RewardedListener>("show"), "onCardClose");
    Assert.False(closed.value.get);
  }

  [Fact]
  public void youAppiVideoIsShownWhenItsVideoStartsAndClosedWhenSkipped() {
    // The video variant counts onVideoStart as Shown and a skip as Closed.
    var interstitial = init(YouAPPiVideoAdNet.factory).createInterstitialFns.get().waterfall;
    var interstitials = statuses(interstitial);

    interstitial.load();
    var l = listener<YouAPPiAdNet.InterstitialVideoListener>("isReady");
    java(l, "onAvailabilityChanged", true);
    var events = show(interstitials);
    java(l, "onVideoStart");
    java(l, "onVideoSkipped", 2);
    Assert.Equal(new[] { AdEvent.Shown, AdEvent.Closed }, events);
  }
}

using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks {
  /// <summary>The ads the game shows: interstitials, rewarded ads, banners and the offerwall.</summary>
  public interface LORVARELAds {
    IRxVal<bool> interstitialLoading { get; }
    AdNetworkSignals signals { get; }
    /// <summary>The network that showed the interstitial, None when no network had one.</summary>
    Option<AdNetwork> showInterstitial(string analyticsScreenName);
    IRxVal<bool> rewardedAdAvailable { get; }
    /// <summary>
    /// None when no rewarded ad is ready.
    /// </summary>
    Option<RewardedAdResult> showRewarded(string analyticsScreenName);
    bool bannerLoaded { get; }
    Option<AdNetwork> showBanner(string analyticsScreenName);
    void hideBanner();
    /// <summary>
    /// Network whose banner is on screen, None while hidden.
    /// </summary>
    IRxVal<Option<AdNetwork>> bannerShowing { get; }
    bool networkInitialized(AdNetwork network);
    /// <summary>Stops all ads for good (the player paid).</summary>
    void suicide();
    bool suicided { get; }
    /// <summary>
    /// None when no offerwall applies.
    /// </summary>
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
  }

  public class RewardedAdResult {
    public readonly AdNetwork network;
    /// <summary>
    /// True when the network reported the reward earned, false when the ad was closed first.
    /// </summary>
    public readonly Future<bool> videoWatched;

    public RewardedAdResult(AdNetwork network, Future<bool> videoWatched) {
      this.network = network;
      this.videoWatched = videoWatched;
    }
  }
}

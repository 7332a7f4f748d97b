/*
 * Ad implementation for the editor that talks to no ad network. Interstitials succeed or fail
 * according to a flag. Rewarded ads ask the user through a Yes/No dialog, and banners never load.
 * Whenever the debug console opens, it gets commands to read and set the interstitial, rewarded
 * and banner state.
 */
using Assets.Code.Screens.Factories;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.Init {
  public class GameEditorLORVARELAds : LORVARELAds {
    private readonly DialogFactory factory;
    private readonly IRxRef<Option<AdNetwork>> _bannerShowing;
    /// <summary>
    /// Nothing here ever sets this, so it stays false.
    /// </summary>
    public IRxVal<bool> interstitialLoading { get; } = RxRef.a(false);
    private readonly IRxRef<bool> _incentivizedAdAvailable = RxRef.a(true);
    public AdNetworkSignals signals { get; } = AdNetworkSignals.empty;
    /// <summary>
    /// Starts true, so showInterstitial reports UnityAds until a console command sets this to
    /// false.
    /// </summary>
    private bool hasInterstitial = true;

    public GameEditorLORVARELAds(DialogFactory factory) {
      this.factory = factory;
      _bannerShowing = RxRef.a<Option<AdNetwork>>(F.none<AdNetwork>());
      // Runs on every console show. It registers one query per flag, plus one setter for each
      // value in DConsole.bools.
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor("GameEditorLORVARELAds");
        registrar.register($"{nameof(hasInterstitial)}?", () => hasInterstitial);
        foreach (var b in DConsole.bools) {
          registrar.register($"{nameof(hasInterstitial)}={b}", () => hasInterstitial = b);
        }
        registrar.register($"{nameof(_incentivizedAdAvailable)}?", () => _incentivizedAdAvailable);
        foreach (var b in DConsole.bools) {
          registrar.register($"{nameof(_incentivizedAdAvailable)}={b}", () => _incentivizedAdAvailable.value = b);
        }
        registrar.register($"{nameof(_bannerShowing)}?", () => _bannerShowing);
        // Pretends a UnityAds banner is showing, even though showBanner itself always returns
        // None.
        registrar.register($"{nameof(_bannerShowing)}={true}", () => _bannerShowing.value = AdNetwork.UnityAds.some());
        registrar.register($"{nameof(_bannerShowing)}={false}", () => _bannerShowing.value = F.none<AdNetwork>());
      };
    }

    public Option<AdNetwork> showInterstitial(string analyticsScreenName) =>
      (hasInterstitial).opt(AdNetwork.UnityAds);

    /// <summary>
    /// Starts true and changes only through the console commands.
    /// </summary>
    public IRxVal<bool> rewardedAdAvailable => _incentivizedAdAvailable;

    /// <summary>
    /// Always returns Some with UnityAds. Whether the reward counts is decided later by the user's
    /// answer.
    /// </summary>
    public Option<RewardedAdResult> showRewarded(string analyticsScreenName) {
      var network = AdNetwork.UnityAds;
      var confirmation = this.factory.createQuestion(
        "Incentivized ad fully shown?",
        "Yes", "No"
      ).timeout(10.seconds());
      // The reward counts only when the result's right value is true. Any other outcome of the
      // timed-out dialog maps to false.
      return F.some(new RewardedAdResult(network,
        confirmation.map(e => e.rightValue.getOrElse(false))));
    }

    #region Banner

    public bool bannerLoaded => false;
    public Option<AdNetwork> showBanner(string analyticsScreenName) => Option<AdNetwork>.None;
    public void hideBanner() { }
    #endregion

    #region no-ops

    /// <summary>
    /// These report that no network is initialized and that no offerwall exists, and suicide does
    /// nothing.
    /// </summary>
    public bool networkInitialized(AdNetwork network) => false;
    public void suicide() { }
    public bool suicided => false;
    public Option<LazyVal<LorvarelOfferwall>> offerwall => F.none<LazyVal<LorvarelOfferwall>>();

    #endregion

    public IRxVal<Option<AdNetwork>> bannerShowing => _bannerShowing;
  }
}

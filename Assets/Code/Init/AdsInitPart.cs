/*
 * Gives the main scene the ads subsystem's future and the banner and offerwall state derived from
 * it. init hides the offerwall button first, then sets it up once an offerwall is available and
 * the game handles it.
 */
using System.Collections.Immutable;
using Assets.Code.Configuration;
using Assets.Code.Models;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.Init {
  /// <summary>The ads of the main scene: the ads sub-system, the banner state and the offerwall button.</summary>
  public class AdsInitPart {
    protected readonly AdsInitPartArgs args;
    public readonly IRxRef<bool> canShowNoAds = RxRef.a(true);

    public AdsInitPart(AdsInitPartArgs args) {
      this.args = args;
    }

    public IDelayedInitSubsystem<LORVARELAds> subsystem => args.subsystem;
    public Future<LORVARELAds> ads => subsystem.future;
    public OfferwallButtonPositions offerwall => args.offerwall;
    public ImmutableArray<Screens.enums.ScreensEnum> showBannerScreens => args.gameConfig.general.showBannerScreens;
    public bool alwaysRefreshBanner => args.gameConfig.general.alwaysRefreshBanner;

    /// <summary>
    /// Without an offerwall the result is a future that never completes, so callbacks attached to
    /// it never run.
    /// </summary>
    public Future<LorvarelOfferwall> offerwallF =>
      ads.flatMap(a => a.offerwall.fold(Future<LorvarelOfferwall>.unfulfilled, ow => Future.successful(ow.get)));

    /// <summary>
    /// False until the ads future completes; after that, true while a banner network is showing.
    /// </summary>
    public IRxVal<bool> bannerIsShowing =>
      ads.map(a => a.bannerShowing.map(network => network.isSome)).toRxVal(false);

    public virtual void init() {
      // The button is hidden first; an SDK-handled offerwall leaves the game's own button
      // untouched.
      offerwall.gameObject.SetActive(false);
      offerwallF.onComplete(ow => ow.fns.voidFold(
        gameHandled => offerwall.button.init(gameHandled, Option<UnityEngine.Texture2D>.None, args.analytics),
        sdkHandled => { }
      ));
    }
  }

  public class AdsInitPartFKRs : AdsInitPart {
    public AdsInitPartFKRs(AdsInitPartArgs args, ImmutableArray<WorldModel> wModels, FKRsGameConfig gameConfig) : base(args) { }
  }
}

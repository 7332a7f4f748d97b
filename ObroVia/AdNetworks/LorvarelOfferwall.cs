/*
 * Describes an offerwall in one of two forms: one the game shows itself once its readiness value
 * is true, or one the SDK displays and the game only switches on and off. LorvarelOfferwall holds
 * exactly one of them in an Either, so callers fold over both cases, as the network property does,
 * and it carries the moreExpensiveThanBanner setting alongside.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks {
  public class GameHandledOfferwallFns {
    public readonly AdNetwork network;
    public readonly IRxVal<bool> isReady;
    public readonly Action show;

    public GameHandledOfferwallFns(AdNetwork network, IRxVal<bool> isReady, Action show) {
      this.network = network;
      this.isReady = isReady;
      this.show = show;
    }
  }

  public class SdkHandledOfferwallFns {
    public readonly AdNetwork network;
    readonly Action show, hide;

    public SdkHandledOfferwallFns(AdNetwork network, Action show, Action hide) {
      this.network = network;
      this.show = show;
      this.hide = hide;
    }

    /// <summary>
    /// true calls show and false calls hide; calling twice with the same value runs the same action
    /// twice.
    /// </summary>
    public void setEnabled(bool enabled) {
      if (enabled) show();
      else hide();
    }
  }

  public class LorvarelOfferwall {
    /// <summary>
    /// Left is the game-handled form and Right the SDK-handled one; only the two constructors set
    /// it.
    /// </summary>
    public readonly Either<GameHandledOfferwallFns, SdkHandledOfferwallFns> fns;
    public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

    public AdNetwork network => fns.fold(g => g.network, s => s.network);

    public LorvarelOfferwall(GameHandledOfferwallFns fns, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner) {
      this.fns = Either<GameHandledOfferwallFns, SdkHandledOfferwallFns>.Left(fns);
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
    }

    public LorvarelOfferwall(SdkHandledOfferwallFns fns, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner) {
      this.fns = Either<GameHandledOfferwallFns, SdkHandledOfferwallFns>.Right(fns);
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
    }
  }
}

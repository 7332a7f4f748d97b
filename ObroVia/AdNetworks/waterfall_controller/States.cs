/*
 * Two closed families of results for ad loading. AdNetworkState records a network's progress: two
 * started states, ready with its ad, or its ad taken, with finished true only for the last two.
 * AdStatus is what a network's status stream reports: an ad, a failure or an expiry. Private base
 * constructors keep both base classes to their nested cases.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public interface IAdNetworkState<A> {
    Option<A> value { get; }
    bool finished { get; }
  }

  public abstract class AdNetworkState<A> : IAdNetworkState<A> {
    public Option<A> value { get; }
    public bool finished { get; }

    AdNetworkState(Option<A> value, bool finished) {
      this.value = value;
      this.finished = finished;
    }

    public class Started : AdNetworkState<A> { public Started() : base(Option<A>.None, false) { } }
    public class StartedDelayed : AdNetworkState<A> { public StartedDelayed() : base(Option<A>.None, false) { } }
    public class Ready : AdNetworkState<A> { public Ready(A a) : base(F.some(a), true) { } }
    /// <summary>The ad was taken to be shown.</summary>
    public class Retrieved : AdNetworkState<A> { public Retrieved() : base(Option<A>.None, true) { } }
  }

  public interface IAdStatus<A> { }

  public abstract class AdStatus<A> : IAdStatus<A> {
    AdStatus() { }

    public class GotAd : AdStatus<A> {
      public readonly A value;
      /// <summary>
      /// Private; instances come from a, which returns them as IAdStatus.
      /// </summary>
      GotAd(A value) { this.value = value; }
      public static IAdStatus<A> a(A value) => new GotAd(value);
    }

    public class Failure : AdStatus<A> {
      /// <summary>
      /// One shared instance; adStatus maps every result other than Ad and Expired to it.
      /// </summary>
      public static readonly Failure generalInstance = new Failure();
      Failure() { }
    }

    public class AdExpired : AdStatus<A> { }
  }
}

/*
 * Pairs a network with the load action and status stream the waterfall controller uses, which
 * subscribes to status, calls load, and takes the first status or a timeout as that network's
 * answer.
 */
using System;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  /// <summary>One network's part in a waterfall: asked to load, it answers on its status stream.</summary>
  public class AdWaterfallInit<A> {
    public readonly AdNetwork network;
    public readonly Action load;
    /// <summary>
    /// The controller subscribes before calling load, so a status pushed during load, even
    /// synchronously, is seen.
    /// </summary>
    public readonly com.beltelor.LORVARELLib.Reactive.IObservable<IAdStatus<A>> status;

    public AdWaterfallInit(AdNetwork network, Action load, com.beltelor.LORVARELLib.Reactive.IObservable<IAdStatus<A>> status) {
      this.network = network;
      this.load = load;
      this.status = status;
    }
  }

  public static class AdWaterfallInit {
    public static AdWaterfallInit<A> a<A>(AdNetwork network, Action load, com.beltelor.LORVARELLib.Reactive.IObservable<IAdStatus<A>> status) =>
      new AdWaterfallInit<A>(network, load, status);
  }
}

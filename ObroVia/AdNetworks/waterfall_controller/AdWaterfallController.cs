using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  /// <summary>
  /// Asks the networks for an ad one after another, in the configured order, until one has it; a network that fails,
  /// has no fill or does not answer within the fetch timeout is skipped. A new walk starts no sooner than the reset
  /// period after the last one started.
  /// </summary>
  public class AdWaterfallController<A> {
    readonly ImmutableList<AdWaterfallInit<A>> networks;
    readonly AdWaterfallControllerConfig cfg;
    readonly IRxRef<bool> _fetching = RxRef.a(false);
    readonly IRxRef<Option<Tpl<AdNetwork, A>>> _ready = RxRef.a(Option<Tpl<AdNetwork, A>>.None);
    float lastStart = float.NegativeInfinity;

    public IRxVal<bool> fetching => _fetching;
    public IRxVal<Option<Tpl<AdNetwork, A>>> ready => _ready;

    public AdWaterfallController(ImmutableList<AdWaterfallInit<A>> networks, AdWaterfallControllerConfig cfg) {
      this.networks = networks;
      this.cfg = cfg;
    }

    public void fetch() {
      // Does nothing while a walk runs, while a fetched ad waits to be taken, or with no networks;
      // with an empty list nothing is ever scheduled again.
      if (_fetching.value || _ready.value.isSome || networks.IsEmpty) return;
      // Stamped when the walk starts, so the reset period counts from the start of a walk, not its
      // end.
      lastStart = Time.realtimeSinceStartup;
      _fetching.value = true;
      tryNetwork(0);
    }

    void tryNetwork(int idx) {
      // Past the last network with no ad: the walk ends empty and the next one is scheduled.
      if (idx == networks.Count) {
        _fetching.value = false;
        rearm();
        return;
      }
      var network = networks[idx];
      var sub = Subscription.empty;
      // Subscribes before calling load so a status sent during load is not missed; tryComplete
      // keeps only the first status.
      Future<IAdStatus<A>>.async((p, f) => {
        sub = network.status.subscribe(status => p.tryComplete(status));
        f.onComplete(_ => sub.unsubscribe());
        network.load();
      }).timeout(cfg.adFetchTimeout, TimeContext.realTime).onComplete(e => {
        // Unsubscribes here as well, because after a timeout the inner future may never complete.
        sub.unsubscribe();
        // A timeout gives no right value and a status without an ad gives None; both move on to
        // the next network.
        var ad = e.rightValue.flatMap(status => status.gotAdValue());
        if (ad.isNone) tryNetwork(idx + 1);
        else {
          _ready.value = F.t(network.network, ad.get).some();
          _fetching.value = false;
        }
      });
    }

    /// <summary>
    /// Waits out the rest of the reset period in real time: a 30 s period and a walk begun 12 s ago
    /// give 18 s; past the period, fetch runs at once.
    /// </summary>
    void rearm() => ASync.WithDelay(
      Math.Max(0, cfg.resetMinPeriod.seconds - (Time.realtimeSinceStartup - lastStart)), fetch,
      timeScale: TimeScale.Realtime
    );

    /// <summary>Takes the fetched ad to show it; the next walk starts as soon as the reset period allows.</summary>
    public Option<Tpl<AdNetwork, A>> take() {
      var ad = _ready.value;
      // Only taking an ad starts the next walk.
      if (ad.isSome) {
        _ready.value = Option<Tpl<AdNetwork, A>>.None;
        rearm();
      }
      return ad;
    }
  }
}

/*
 * Implements both store interfaces on top of the Store class. Billing is on exactly when init data
 * is given. billingSupported is then a completed future holding this object; otherwise it holds
 * None. A State is created lazily for each product id, and with billing it is filled from the
 * store's owned set and price table. purchase marks a product as owned and as ever purchased, and
 * it reports the purchase to sweet pricing when that is configured. It then returns a Purchase
 * whose consume clears ownership. restorePurchases asks the store again about every product
 * already looked up.
 */
using System.Collections.Generic;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using PlatformStore;

namespace com.beltelor.ObroVia.tlpiab {
  /// <summary>The platform's store: what the player owns, the prices, buying.</summary>
  public class TLPIAB : ITLPIAB, ITLPSupportedIAB {
    public struct InitData {
      public readonly Either<IOSInitData, AndroidInitData> platform;
      /// <summary>
      /// Left carries iOS data and Right carries Android data; the constructor that is called fixes
      /// the side.
      /// </summary>
      public InitData(IOSInitData data) { platform = Either<IOSInitData, AndroidInitData>.Left(data); }
      public InitData(AndroidInitData data) { platform = Either<IOSInitData, AndroidInitData>.Right(data); }
    }

    public class IOSInitData {
      public static readonly IOSInitData instance = new IOSInitData();
      IOSInitData() { }
    }

    public class AndroidInitData {
      /// <summary>Google Play's key purchases are signed with.</summary>
      public readonly string publicKey;
      public AndroidInitData(string publicKey) { this.publicKey = publicKey; }
    }

    class State : IAPState {
      /// <summary>
      /// owned follows current ownership and drops on consume; ever is only ever set to true.
      /// </summary>
      public readonly IRxRef<bool> owned = RxRef.a(false), ever = RxRef.a(false);
      public readonly Promise<StorePrice> price;
      public IRxVal<bool> everBeenPurchased => ever;
      public Future<StorePrice> storePrice { get; }
      /// <summary>
      /// Creates the promise together with its future; askStore completes it when it finds a price.
      /// </summary>
      public State() { storePrice = Future<StorePrice>.async(out price); }
    }

    readonly bool billing;
    readonly Option<SweetPricingInitialized> sweetPricing;
    readonly Dictionary<string, State> states = new Dictionary<string, State>();

    public Future<Option<ITLPSupportedIAB>> billingSupported { get; }

    public TLPIAB(Option<InitData> initData, Option<SweetPricingInitialized> sweetPricing) {
      billing = initData.isSome;
      this.sweetPricing = sweetPricing;
      // The cast gives the Option the interface as its element type; without init data the future
      // holds None.
      billingSupported = Future.successful(billing.opt((ITLPSupportedIAB) this));
    }

    State state(IAP iap) {
      State s;
      // Keyed by unique id, so two IAP objects with the same id share one State.
      if (!states.TryGetValue(iap.uniqueId, out s)) {
        s = states[iap.uniqueId] = new State();
        // Without billing the store is never asked, so owned stays false and storePrice never
        // completes.
        if (billing) askStore(iap.uniqueId, s);
      }
      return s;
    }

    static void askStore(string productId, State s) {
      // Only raises flags: a product missing from owned leaves the earlier values as they were.
      if (Store.owned.Contains(productId)) s.owned.value = s.ever.value = true;
      string price;
      // tryComplete ignores later prices, so the first price found stays, even across
      // restorePurchases.
      if (Store.prices.TryGetValue(productId, out price)) s.price.tryComplete(new StorePrice(price));
    }

    public IAPState getState(IAP iap) => state(iap);
    public IRxVal<bool> purchaseState(IAP iap) => state(iap).owned;

    public Future<Option<Purchase>> purchase(IAP iap) {
      var s = state(iap);
      // Store.purchase returns its result directly, so the returned future is already completed in
      // both cases.
      if (!Store.purchase(iap.uniqueId)) {
        if (Log.isInfo) Log.info($"[{nameof(TLPIAB)}] purchase of {iap.uniqueId} failed");
        return Future.successful(Option<Purchase>.None);
      }
      s.owned.value = s.ever.value = true;
      track("purchase");
      return Future.successful(F.some(new Purchase(() => {
        // Consuming clears owned but leaves ever at true.
        Store.consume(iap.uniqueId);
        s.owned.value = false;
      })));
    }

    public void trackStoreView() => track("store_view");

    void track(string eventName) {
      foreach (var sp in sweetPricing) sp.agent.track(eventName, sp.properties);
    }

    public void restorePurchases() {
      // Products never looked up through state are not queried.
      foreach (var kv in states) askStore(kv.Key, kv.Value);
    }
  }
}

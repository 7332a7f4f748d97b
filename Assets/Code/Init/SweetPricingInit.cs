/*
 * Starts a pricing variant fetch when constructed, and later combines the fetched variant with the
 * given IAPs.
 */
using System.Collections.Generic;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Init {
  public struct SweetPricingInit {
    public readonly ISweetPricing agent;
    public readonly StoreId storeId;
    public readonly Future<Variant> variant;

    public SweetPricingInit(ISweetPricing agent, StoreId storeId) {
      this.agent = agent;
      this.storeId = storeId;

      variant = agent.fetch(storeId);
    }

    public Option<SweetPricingInitialized> toInitialized(IEnumerable<IAP> iaps) {
      // A lambda cannot capture a struct's this, so agent is copied to a local first.
      var agent = this.agent;
      // Reads the fetch result as it stands at call time; nothing here waits for the future.
      return variant.value.map(v => 
        new SweetPricingInitialized(agent, v, iaps.toSweetPricingProperties(v))
      );
    }
  }
}

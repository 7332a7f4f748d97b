using System;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.tlpiab {
  /// <summary>
  /// Owned state can be read even when billingSupported gives None.
  /// </summary>
  public interface ITLPIAB : IAPStateProvider {
    /// <summary>The store to buy from, None where there is no billing.</summary>
    Future<Option<ITLPSupportedIAB>> billingSupported { get; }
  }

  public interface ITLPSupportedIAB : IAPStateProvider {
    /// <summary>None when the purchase failed or was cancelled.</summary>
    Future<Option<Purchase>> purchase(IAP iap);
    void trackStoreView();
    void restorePurchases();
  }

  /// <summary>
  /// consume runs the given action and runs it again on every call.
  /// </summary>
  public class Purchase {
    readonly Action _consume;
    public Purchase(Action consume) { _consume = consume; }

    public void consume() => _consume();
  }
}

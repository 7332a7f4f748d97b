using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.tlpiab {
  public interface IAPStateProvider {
    IAPState getState(IAP iap);
    /// <summary>Whether the player owns the product now.</summary>
    IRxVal<bool> purchaseState(IAP iap);
  }

  public interface IAPState {
    /// <summary>
    /// In TLPIAB this stays true after a consumable is consumed, unlike purchaseState.
    /// </summary>
    IRxVal<bool> everBeenPurchased { get; }
    /// <summary>The price as the store shows it, once the store tells it.</summary>
    Future<StorePrice> storePrice { get; }
  }

  /// <summary>
  /// The store's text, kept as given and never parsed.
  /// </summary>
  public struct StorePrice {
    public readonly string price;
    public StorePrice(string price) { this.price = price; }
  }
}

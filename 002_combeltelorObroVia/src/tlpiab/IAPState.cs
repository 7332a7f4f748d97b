using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.tlpiab {
  public interface IAPStateProvider {
    IAPState getState(IAP iap);
  }

  public interface IAPState {
    IRxVal<bool> everBeenPurchased { get; }
  }
}

using Assets.Code.Cars;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Assets.Code.Models {
  public class CarsSkinModel {
    /// <summary>
    /// One model per prefab for the lifetime of the process. A later call with a different iab
    /// returns the cached model unchanged.
    /// </summary>
    private static readonly Dictionary<CarBinding, CarsSkinModel> cache = new Dictionary<CarBinding, CarsSkinModel>();

    public static CarsSkinModel a(IAPStateProvider iab, CarBinding prefab) =>
      cache.getOrUpdate(prefab, () => new CarsSkinModel(iab, prefab));

    public readonly PermanentIAP iapData;
    public readonly IAPState purchaseInfo;

    public IRxVal<bool> isUnlocked { get { return this._isUnlocked; } }
    /// <summary>
    /// Writable field behind the read-only isUnlocked view.
    /// </summary>
    public RxRef<bool> _isUnlocked = new RxRef<bool>(false);
    private readonly RxRef<bool> permanentlyUnlocked;
    public CarBinding prefab;
    public readonly ImmutableArray<WorldCarType> types;

    CarsSkinModel(
      IAPStateProvider iab,
      CarBinding prefab)
    {
      this.prefab = prefab;
      this.types = prefab.types;

      // Keyed by the IAP unique id, so the flag persists across sessions.
      permanentlyUnlocked =
        PrefVal.player.boolean(
          "car-permanent|" + prefab.iapData.uniqueId
        ).toRxRef();

      this.iapData = prefab.iapData;
      this.purchaseInfo = iab.getState(prefab.iapData);
      purchaseInfo
        .everBeenPurchased
        .subscribe(purchased => {
          // Any past purchase of the item unlocks the car.
          if (purchased) unlockTemporary();
        });
      // If we are unlocked temporarily, but we got unlocked permanently
      // we should realize and switch to temporarily unlocked state as
      // this is a more relevant model. View logic should still have
      // the knowledge if the item is permanently or temporarily unlocked.
      permanentlyUnlocked
        .subscribe(unlocked => {
          if (unlocked) unlockTemporary();
        });
    }

    public void unlockTemporary() => _isUnlocked.value = true;

    public void unlockPermanently() {
      // Setting the pref fires the subscription above, which also sets the temporary flag.
      permanentlyUnlocked.value = true;
    }
  }
}

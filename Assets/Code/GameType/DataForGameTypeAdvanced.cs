/*
 * Game-type data that adds a consumable fuel-refill purchase with optional sweet-pricing settings
 * and includes it in the purchase list.
 */
using System.Collections.Generic;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Serialization;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.GameType {
  public class DataForGameTypeAdvanced : DataForGameType {
    [SerializeField, FormerlySerializedAs("refillFuel")] ConsumableIAP _refillFuel = default;
    [SerializeField] SweetPricingGroupOption _refillFuelSweetPricing = default;

    public ConsumableIAP refillFuel => _refillFuel;
    /// <summary>
    /// Relies on an implicit conversion from the serialized option wrapper to
    /// Option&lt;SweetPricingGroup&gt;.
    /// </summary>
    public Option<SweetPricingGroup> refillFuelSweetPricing => _refillFuelSweetPricing;

    /// <summary>
    /// Appends the refill purchase after everything the base class yields, labelled
    /// "DataForGameTypeAdvanced.refillFuel".
    /// </summary>
    public override IEnumerable<UnvalidatedIAP> allIAPs() {
      var refillFuel = new UnvalidatedIAP($"{nameof(DataForGameTypeAdvanced)}.{nameof(this.refillFuel)}", this.refillFuel);
      return base.allIAPs().Concat(refillFuel);
    }
  }
}

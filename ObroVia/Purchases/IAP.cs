/*
 * Describes in-app products as data that Unity can serialize. IAP keeps its listing, price and
 * unique id in private serialized fields behind read-only accessors, and adds an optional sweet
 * pricing group. Subclasses decide only whether the product is consumable. PermanentIAP is not
 * consumable and ConsumableIAP is. VirtualCurrencyIAP is a consumable that grants a base amount
 * plus a bonus and is never in a sweet pricing group. UnvalidatedIAP pairs a product with a label.
 */
using System;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.Purchases {
  [Serializable]
  public class IAPListing {
    public string title;
  }

  [Serializable]
  public struct Price {
    /// <summary>
    /// A price in cents; the products built in Scenes use 99 and 199.
    /// </summary>
    public int cents;

    public Price(int cents) { this.cents = cents; }
  }

  [Serializable]
  public abstract class IAP {
    [SerializeField] IAPListing _defaultLanguageListing;
    [SerializeField] Price _price;
    [SerializeField] string _uniqueId;

    /// <summary>
    /// Readonly and not marked SerializeField, so Unity's serializer does not store it; only the
    /// constructor sets it.
    /// </summary>
    public readonly Option<SweetPricingGroup> sweetPricingGroup;

    protected IAP(IAPListing defaultLanguageListing, Price price, string uniqueId, Option<SweetPricingGroup> sweetPricingGroup) {
      _defaultLanguageListing = defaultLanguageListing;
      _price = price;
      _uniqueId = uniqueId;
      this.sweetPricingGroup = sweetPricingGroup;
    }

    public IAPListing defaultLanguageListing => _defaultLanguageListing;
    public Price price => _price;
    public string uniqueId => _uniqueId;
    public abstract bool consumable { get; }

    public void onValidate() {
      // The message names the concrete subclass, e.g. "ConsumableIAP has no unique id"; both null
      // and "" throw.
      if (string.IsNullOrEmpty(_uniqueId)) throw new Exception($"{GetType().Name} has no unique id");
    }
  }

  [Serializable]
  public class PermanentIAP : IAP {
    public PermanentIAP(IAPListing defaultLanguageListing, Price price, string uniqueId, Option<SweetPricingGroup> sweetPricingGroup)
      : base(defaultLanguageListing, price, uniqueId, sweetPricingGroup) { }

    public override bool consumable => false;
  }

  [Serializable]
  public class ConsumableIAP : IAP {
    public ConsumableIAP(IAPListing defaultLanguageListing, Price price, string uniqueId, Option<SweetPricingGroup> sweetPricingGroup)
      : base(defaultLanguageListing, price, uniqueId, sweetPricingGroup) { }

    public override bool consumable => true;
  }

  [Serializable]
  public class VirtualCurrencyIAP : ConsumableIAP {
    public int amount, extraAmount;

    public VirtualCurrencyIAP(
      IAPListing defaultLanguageListing, Price price, string uniqueId, int amount, int extraAmount
    ) : base(defaultLanguageListing, price, uniqueId, Option<SweetPricingGroup>.None) {
      this.amount = amount;
      this.extraAmount = extraAmount;
    }

    /// <summary>
    /// The total units granted, e.g. 1000 + 0 = 1000 for the coin pack in Scenes; in an unchecked
    /// context, sums past int.MaxValue wrap around.
    /// </summary>
    public int totalAmount => amount + extraAmount;
  }

  public struct UnvalidatedIAP {
    public readonly string label;
    public readonly IAP iap;

    public UnvalidatedIAP(string label, IAP iap) {
      this.label = label;
      this.iap = iap;
    }
  }
}

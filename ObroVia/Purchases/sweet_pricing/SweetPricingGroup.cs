/*
 * A sweet pricing group carries no data; SweetPricingGroupOption lets Unity serialize an optional
 * group and converts implicitly to an Option.
 */
using System;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Purchases.sweet_pricing {
  [Serializable]
  public class SweetPricingGroup { }

  [Serializable]
  public class SweetPricingGroupOption : UnityOption<SweetPricingGroup> {
    public static implicit operator Option<SweetPricingGroup>(SweetPricingGroupOption o) => o.value;
  }
}

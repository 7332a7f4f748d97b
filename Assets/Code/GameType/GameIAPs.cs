/*
 * Serializable pair of one-time purchases, one removing ads and one unlocking the full game, each
 * with a built-in default listing, price and product id. The all property wraps both in labelled
 * entries, and OnValidate runs each purchase's own validation.
 */
using System;
using AdvancedInspector;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Serialization;
using static com.beltelor.LORVARELLib.Functional.F;
using Debug = UnityEngine.Debug;

namespace Assets.Code.GameType {
  [Serializable, AdvancedInspector.AdvancedInspector(true)]
  public class GameIAPs : IMB_OnValidate {
    [SerializeField, FormerlySerializedAs("noAds")] NoAdsIAP _noAds = default;
    [SerializeField, FormerlySerializedAs("fullGame")] FullGameIAP _fullGame = default;

    public NoAdsIAP noAds => _noAds;
    public FullGameIAP fullGame => _fullGame;

    /// <summary>
    /// Builds a new two-element array on every access, ordered noAds then fullGame.
    /// </summary>
    public UnvalidatedIAP[] all => new[] {
      new UnvalidatedIAP($"{nameof(GameIAPs)}.{nameof(noAds)}", noAds),
      new UnvalidatedIAP($"{nameof(GameIAPs)}.{nameof(fullGame)}", fullGame)
    };

    public void OnValidate() {
      foreach (var iap in all) iap.iap.onValidate();
    }

    [Serializable, AdvancedInspector.AdvancedInspector(true)]
    public class NoAdsIAP : PermanentIAP {
      /// <summary>
      /// Parameterless constructor so Unity's serializer can create this nested object; all of its
      /// defaults are fixed here in the base call.
      /// </summary>
      public NoAdsIAP() : base(
        new IAPListing { title = "Turn Ads Off - Forever!" },
        new Price(149), "no_ads", Option<SweetPricingGroup>.None
      ) { }
    }

    [Serializable, AdvancedInspector.AdvancedInspector(true)]
    public class FullGameIAP : PermanentIAP {
      public FullGameIAP() : base(
        new IAPListing { title = "Unlock All Content - Full Game Experience!" },
        new Price(599), "all_content", Option<SweetPricingGroup>.None
      ) { }
    }
  }
}

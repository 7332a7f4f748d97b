using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.ObroVia.Purchases.sweet_pricing {
  public struct AppKey {
    public readonly string key;
    public AppKey(string key) { this.key = key; }
  }

  public struct StoreId {
    public readonly string id;
    public StoreId(string id) { this.id = id; }
  }

  /// <summary>The prices the sweet pricing server picked for this player.</summary>
  public struct Variant {
    public readonly string name;
    public Variant(string name) { this.name = name; }
    public override string ToString() => $"Variant({name})";
  }

  public interface ISweetPricing {
    Future<Variant> fetch(StoreId storeId);
    void track(string eventName, IDictionary<string, string> properties);
  }

  public class SweetPricingInitialized {
    public readonly ISweetPricing agent;
    public readonly Variant variant;
    public readonly IDictionary<string, string> properties;

    public SweetPricingInitialized(ISweetPricing agent, Variant variant, IDictionary<string, string> properties) {
      this.agent = agent;
      this.variant = variant;
      this.properties = properties;
    }
  }

  public static class SweetPricing {
    public static ISweetPricing create(ILog log, AppKey appKey, Dictionary<string, string> properties) =>
      new Agent(log, appKey, properties);

    /// <summary>What the server is told with each event: the variant and the products' prices in it.</summary>
    public static IDictionary<string, string> toSweetPricingProperties(this IEnumerable<IAP> iaps, Variant variant) {
      // Product id to price in cents as text, e.g. refill-fuel -> "99"; ToDictionary throws if two
      // products share an id.
      var properties = iaps.ToDictionary(iap => iap.uniqueId, iap => iap.price.cents.ToString());
      // Written after the product entries, so a product whose id is "variant" is overwritten by
      // the variant name.
      properties["variant"] = variant.name;
      return properties;
    }

    class Agent : ISweetPricing {
      readonly ILog log;
      readonly AppKey appKey;
      readonly Dictionary<string, string> properties;

      public Agent(ILog log, AppKey appKey, Dictionary<string, string> properties) {
        this.log = log;
        this.appKey = appKey;
        this.properties = properties;
      }

      WWWForm form(IDictionary<string, string> data) {
        // Every post carries app_key first, then each entry of data in enumeration order; AddField
        // appends, so a data key named app_key adds a second field.
        var f = new WWWForm();
        f.AddField("app_key", appKey.key);
        foreach (var kv in data) f.AddField(kv.Key, kv.Value);
        return f;
      }

      public Future<Variant> fetch(StoreId storeId) {
        var f = form(properties);
        f.AddField("store_id", storeId.id);
        // Completes only on a successful response, with the raw response text as the variant name;
        // on a failed request only a warning is logged and the promise stays incomplete.
        return Future<Variant>.async(p =>
          ASync.wwwFuture(new WWW(LORVARELSettings.sweetPricingUrl + "variant", f)).value.onComplete(e => {
            foreach (var result in e.rightValue) result.voidFold(
              err => { if (log.isWarn()) log.warn($"Sweet pricing variant not fetched: {err}"); },
              www => p.complete(new Variant(www.text))
            );
          })
        );
      }

      public void track(string eventName, IDictionary<string, string> data) {
        var f = form(data);
        f.AddField("event", eventName);
        // The request is started and its response is not read here.
        new WWW(LORVARELSettings.sweetPricingUrl + "event", f).forSideEffects();
      }
    }
  }

  public static class EditorSweetPricingCreator {
    /// <summary>The editor prices with sweet pricing only when a product is in a sweet pricing group.</summary>
    public static Option<ISweetPricing> a(ISweetPricing agent, ImmutableArray<IAP> iaps) =>
      iaps.Any(iap => iap.sweetPricingGroup.isSome).opt(agent);
  }
}

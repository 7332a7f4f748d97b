using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code.Utils {
  /// <summary>One copy of a prototype material per key, made once and set up by <c>onCreate</c>.</summary>
  public class MaterialCache<K> {
    /// <summary>
    /// Keyed by prototype and key together, so one key used with two prototypes gives two copies.
    /// </summary>
    readonly Dictionary<Tpl<Material, K>, Material> cache = new Dictionary<Tpl<Material, K>, Material>();
    readonly Action<Material, K> onCreate;

    public MaterialCache(Action<Material, K> onCreate) { this.onCreate = onCreate; }

    /// <summary>
    /// Copies are kept for the cache's lifetime; nothing here releases them.
    /// </summary>
    public Material add(Material prototype, K key) =>
      cache.getOrUpdate(new Tpl<Material, K>(prototype, key), () => {
        var material = new Material(prototype);
        onCreate(material, key);
        return material;
      });
  }
}

/*
 * Base for components that, on Awake, read the active level part, look up an array by a serialized
 * key, pick one entry at random and hand it to the subclass. Subclasses supply the dictionary, how
 * to unwrap the array and what to do with the chosen element.
 */
using System.Collections.Generic;
using AdvancedInspector;
using Assets.Code;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;

namespace Code.AssetSwappers {
  public abstract class SwapBase<A, B> : MonoBehaviour, IMB_Awake {
    /// <summary>
    /// Key into the dictionary returned by extract; set in the inspector.
    /// </summary>
    [SerializeField] string type;
    public string getType => type;
    
    protected abstract IDictionary<string, A> extract(Assets.Code.WorldBindingLevelPart lp);
    protected abstract B[] extract(A arrayStruct);

    protected abstract void awake(B element);
    
    /// <summary>
    /// Read-only inspector view of the key.
    /// </summary>
    [UsedImplicitly, Inspect, ReadOnly]
    string actualType => type;
    
    /// <summary>
    /// Prefix used in error logs to tell subclasses apart.
    /// </summary>
    protected abstract string typeName { get; }

    /// <summary>
    /// Stops at the first failure: no level part, key absent or empty array, logging an error each
    /// time; awake runs only when every step succeeds.
    /// </summary>
    public void Awake() {
      var lp = Level.instance.worldBindingLp;
      if (!lp) {
        if (Log.isError) Log.error($"[{typeName}] Level Part not found");
      } else {
        var element = extract(lp).@get(type);

        if (element.isNone) {
          if (Log.isError) Log.error($"[{typeName}] Type \"{type}\" does not exist in current Level Part");
        } else {
          // random yields None for an empty array, which is the "is empty" case below.
          var swapResult = extract(element.get).random();
          if (swapResult.isNone) {
            if (Log.isError) Log.error($"[{typeName}] Type \"{type}\" is empty");
          } else {
            awake(swapResult.get);
          }
        }
      }
    }
  }
}

/*
 * Instantiates a randomly picked prefab from the level part's prefab lookup and attaches the copy
 * as a child of this object, so the level part decides what visual or object appears here.
 */
using System.Collections.Generic;
using Assets.Code;
using static Assets.Code.WorldBindingLevelPart;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Code.AssetSwappers {
  public class PrefabSwap : SwapBase<PrefabArray, GameObject> {
    protected override IDictionary<string, PrefabArray> extract(Assets.Code.WorldBindingLevelPart lp) => lp.assetSwapPrefabs;
    protected override GameObject[] extract(PrefabArray arrayStruct) => arrayStruct.array;

    protected override void awake(GameObject element) {
      // The source prefab is left untouched; each Awake adds one new child copy.
      var clone = Object.Instantiate(element);
      var cloneTransform = clone.transform;
      // Passing false makes the clone's transform values count as local to this object instead of
      // keeping its world pose, before the local reset that follows.
      cloneTransform.SetParent(transform, false);
      cloneTransform.resetLocalAll();
    }
    
    protected override string typeName => "PrefabSwap";
  }
}

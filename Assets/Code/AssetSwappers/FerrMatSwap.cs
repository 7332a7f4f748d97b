/*
 * Picks a random terrain material from the current level part's lookup under this object's type
 * key, and forces it onto the path terrain component on the same object.
 */
using System.Collections.Generic;
using static Assets.Code.WorldBindingLevelPart;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Code.AssetSwappers {
  [RequireComponent(typeof(Ferr2DT_PathTerrain))]
  public class FerrMatSwap : SwapBase<Ferr2DMatArray, Ferr2DT_TerrainMaterial> {
    protected override IDictionary<string, Ferr2DMatArray> extract(Assets.Code.WorldBindingLevelPart lp) => lp.assetSwapFerrMat;
    protected override Ferr2DT_TerrainMaterial[] extract(Ferr2DMatArray arrayStruct) => arrayStruct.array;

    protected override void awake(Ferr2DT_TerrainMaterial element) {
      // Only the single randomly chosen material is applied; RequireComponent above keeps the
      // terrain component on this object for this lookup.
      GetComponent<Ferr2DT_PathTerrain>().ForceMaterial(element);
    }

    protected override string typeName => "FerrMatSwap";
  }
}

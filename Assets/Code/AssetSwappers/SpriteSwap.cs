/*
 * Replaces the sprite on this object's SpriteRenderer with one chosen at random from the level
 * part's sprite lookup.
 */
using System.Collections.Generic;
using static Assets.Code.WorldBindingLevelPart;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Code.AssetSwappers {
  [RequireComponent(typeof(SpriteRenderer))]
  public class SpriteSwap : SwapBase<SpriteArray, Sprite> {
    protected override IDictionary<string, SpriteArray> extract(Assets.Code.WorldBindingLevelPart lp) => lp.assetSwapSprites;
    protected override Sprite[] extract(SpriteArray arrayStruct) => arrayStruct.array;

    protected override void awake(Sprite element) {
      // RequireComponent keeps the renderer present, so this assignment simply overrides whatever
      // sprite the prefab had.
      GetComponent<SpriteRenderer>().sprite = element;
    }

    protected override string typeName => "SpriteSwap";
  }
}

/*
 * Gives several sprite renderers matching random sprites in Start by drawing one index and using
 * it in every pack.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class RandomSpriteMultiple : MonoBehaviour, IMB_Start {
    [SerializeField, NotNull, NonEmpty] private SpritePack[] spritePacks;

    [System.Serializable] public struct SpritePack {
      [SerializeField, NotNull] public SpriteRenderer spriteRenderer;
      [SerializeField, NotNull, NonEmpty] public Sprite[] spriteToAssign;
    }

    public void Start() {
      // The index comes from the first pack's length, so every other pack needs at least that many
      // sprites; a null entry leaves that renderer's sprite unchanged.
      var index = Random.Range(0, spritePacks[0].spriteToAssign.Length);
      foreach (var pack in spritePacks) {
        var sprite = pack.spriteToAssign[index];

        if (sprite == null) continue;
        pack.spriteRenderer.sprite = sprite;
      }
    }  
  }
}

/*
 * Lets one body part of the biker switch to a fixed sprite and back. In Start it finds the nearest
 * SwapBikerSprites on this object or its parents and takes the renderer that matches spriteType.
 * It also remembers that renderer's current sprite. SwapToNewSprite puts spriteToChange on the
 * renderer and SwapBack puts the remembered sprite back, so both need Start to have run first.
 */
using Assets.MiniScripts.MadMax;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.MiniScripts.BikerSpriteChange
{
  internal class BikerSpriteSwapAnimation : MonoBehaviour, IMB_Start
  {
    /// <summary>
    /// Chooses which of the SwapBikerSprites renderers this component drives.
    /// </summary>
    [SerializeField] private BikerSpriteSwapAnimation.SpriteType spriteType;
    [SerializeField] private Sprite spriteToChange;
    private SpriteRenderer sr;
    private Sprite oldSprite;

    public void Start()
    {
      // The case order differs from the enum order, which does not matter because each case names
      // its enum value.
      switch (this.spriteType)
      {
        case BikerSpriteSwapAnimation.SpriteType.Head:
          this.SetRenderer(this.GetComponentInParent<SwapBikerSprites>().headSprite);
          break;
        case BikerSpriteSwapAnimation.SpriteType.Torso:
          this.SetRenderer(this.GetComponentInParent<SwapBikerSprites>().bodySprite);
          break;
        case BikerSpriteSwapAnimation.SpriteType.UpperLeg:
          this.SetRenderer(this.GetComponentInParent<SwapBikerSprites>().upperLegSprite);
          break;
        case BikerSpriteSwapAnimation.SpriteType.UpperArm:
          this.SetRenderer(this.GetComponentInParent<SwapBikerSprites>().upperArmSprite);
          break;
        case BikerSpriteSwapAnimation.SpriteType.LowerArm:
          this.SetRenderer(this.GetComponentInParent<SwapBikerSprites>().lowerArmSprite);
          break;
        case BikerSpriteSwapAnimation.SpriteType.LowerLeg:
          this.SetRenderer(this.GetComponentInParent<SwapBikerSprites>().lowerLegSprite);
          break;
      }
    }

    private void SetRenderer(SpriteRenderer spriteRenderer)
    {
      this.sr = spriteRenderer;
      // The sprite is taken once, at Start, so SwapBack restores the sprite the renderer had then,
      // not any sprite set on it later.
      this.oldSprite = this.sr.sprite;
    }

    /// <summary>
    /// sr stays null until Start has picked a renderer.
    /// </summary>
    public void SwapToNewSprite() => this.sr.sprite = this.spriteToChange;

    public void SwapBack() => this.sr.sprite = this.oldSprite;

    public enum SpriteType
    {
      Head,
      Torso,
      UpperArm,
      UpperLeg,
      LowerArm,
      LowerLeg,
    }
  }
}

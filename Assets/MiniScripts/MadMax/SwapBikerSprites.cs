/*
 * At Start, looks for a BikerSpriteBindings on this object or its children; if there is none,
 * nothing changes. Each non-null sprite in the bindings replaces the sprite of the matching
 * renderer field. If useBikerOffset is set, the arm and leg hinge joints found through their
 * binding markers get their connected anchors shifted by the offsets. BikerSpriteSwapAnimation
 * reads these same renderer fields to swap sprites later.
 */
using Assets.MiniScripts.BikerSpriteChange;
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.MiniScripts.MadMax
{
  internal class SwapBikerSprites : MonoBehaviour, IMB_Start
  {
    [SerializeField] [NotNull]
    public SpriteRenderer headSprite;
    [SerializeField] [NotNull]
    public SpriteRenderer bodySprite;
    [SerializeField] [NotNull]
    public SpriteRenderer upperArmSprite;
    [SerializeField] [NotNull]
    public SpriteRenderer lowerArmSprite;
    [SerializeField] [NotNull]
    public SpriteRenderer upperLegSprite;
    [SerializeField] [NotNull]
    public SpriteRenderer lowerLegSprite;

    public void Start()
    {
      // Takes the first bindings found, searching this object before its children.
      MadMax.BikerSpriteBindings bindings = this.gameObject.GetComponentInChildren<MadMax.BikerSpriteBindings>();
      if (bindings == null)
        return;
      this.changeSprite(this.headSprite, bindings.headSprite);
      this.changeSprite(this.bodySprite, bindings.bodySprite);
      this.changeSprite(this.upperArmSprite, bindings.upperArmSprite);
      this.changeSprite(this.lowerArmSprite, bindings.lowerArmSprite);
      this.changeSprite(this.upperLegSprite, bindings.upperLegSprite);
      this.changeSprite(this.lowerLegSprite, bindings.lowerLegSprite);
      // The joint offsets are only applied after the sprites have been set.
      if (!bindings.useBikerOffset)
        return;
      // Each lookup returns the first marker found on this object or its children.
      this.ApplyOffSet(this.gameObject.GetComponentInChildren<BikerArmJointBinding>().GetJoint(), bindings.offSet.Arm);
      this.ApplyOffSet(this.gameObject.GetComponentInChildren<BikerLegJointBinding>().GetJoint(), bindings.offSet.Leg);
    }

    private void ApplyOffSet(HingeJoint2D joint, Vector2 offSet)
    {
      // Adds to the existing anchor: (1, 2) plus an offset of (0.5, -0.25) gives (1.5, 1.75).
      joint.connectedAnchor = new Vector2(joint.connectedAnchor.x + offSet.x, joint.connectedAnchor.y + offSet.y);
    }

    private void changeSprite(SpriteRenderer sr, Sprite sprite)
    {
      // A null sprite leaves the renderer's current sprite in place.
      if (sprite == null)
        return;
      sr.sprite = sprite;
    }
  }
}

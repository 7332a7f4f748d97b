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
      MadMax.BikerSpriteBindings componentInChildren = this.gameObject.GetComponentInChildren<MadMax.BikerSpriteBindings>();
      if (componentInChildren == null)
        return;
      this.changeSprite(this.headSprite, componentInChildren.headSprite);
      this.changeSprite(this.bodySprite, componentInChildren.bodySprite);
      this.changeSprite(this.upperArmSprite, componentInChildren.upperArmSprite);
      this.changeSprite(this.lowerArmSprite, componentInChildren.lowerArmSprite);
      this.changeSprite(this.upperLegSprite, componentInChildren.upperLegSprite);
      this.changeSprite(this.lowerLegSprite, componentInChildren.lowerLegSprite);
      if (!componentInChildren.useBikerOffset)
        return;
      this.ApplyOffSet(this.gameObject.GetComponentInChildren<BikerArmJointBinding>().GetJoint(), componentInChildren.offSet.Arm);
      this.ApplyOffSet(this.gameObject.GetComponentInChildren<BikerLegJointBinding>().GetJoint(), componentInChildren.offSet.Leg);
    }

    private void ApplyOffSet(HingeJoint2D joint, Vector2 offSet)
    {
      Vector2 vector2 = new Vector2(joint.connectedAnchor.x + offSet.x, joint.connectedAnchor.y + offSet.y);
      joint.connectedAnchor = vector2;
    }

    private void changeSprite(SpriteRenderer sr, Sprite sprite)
    {
      if (sprite == null)
        return;
      sr.sprite = sprite;
    }
  }
}

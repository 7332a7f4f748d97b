/*
 * Per-biker data read by SwapBikerSprites at Start. It holds the replacement sprites for six body
 * parts and an optional offset that shifts the arm and leg hinge anchors. A sprite field left
 * empty keeps the existing sprite for that part.
 */
using System;
using AdvancedInspector;
using UnityEngine;

namespace Assets.MiniScripts.MadMax
{
  internal class BikerSpriteBindings : MonoBehaviour
    {
    [SerializeField] public bool useBikerOffset;
    /// <summary>
    /// Shown in the inspector only when useBikerOffset is set, and applied only then.
    /// </summary>
    [SerializeField, Inspect(nameof (UseBikerOffset))] public BikerSpriteBindings.BikerOffSet offSet;
    private bool UseBikerOffset() => this.useBikerOffset;

    [Serializable]
    public struct BikerOffSet
    {
      /// <summary>
      /// Added to the connected anchor of the joint found by BikerArmJointBinding; Leg goes to the
      /// one found by BikerLegJointBinding.
      /// </summary>
      public UnityEngine.Vector2 Arm;
      public UnityEngine.Vector2 Leg;
    }

    public UnityEngine.Sprite headSprite;
    public UnityEngine.Sprite bodySprite;
    public UnityEngine.Sprite lowerLegSprite;
    public UnityEngine.Sprite upperLegSprite;
    public UnityEngine.Sprite lowerArmSprite;
    public UnityEngine.Sprite upperArmSprite;
    }
}

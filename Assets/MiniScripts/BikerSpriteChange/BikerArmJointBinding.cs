/*
 * Marker for the arm joint's GameObject; GetJoint returns the HingeJoint2D on that same object.
 */
using UnityEngine;

namespace Assets.MiniScripts.BikerSpriteChange
{
  internal class BikerArmJointBinding : MonoBehaviour
  {
    public UnityEngine.HingeJoint2D GetJoint() => this.gameObject.GetComponent<UnityEngine.HingeJoint2D>();
  }
}

/*
 * Drives a list of hinge joints at one of three per-joint motor speeds, picked by a target.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Advanced {
  public class BikerJointSettings : MonoBehaviour {
    public enum TargetType : byte { BACK, FORWARD, NORMAL }

    [Serializable]
    public struct JointTarget {
      [NotNull] public HingeJoint2D joint;
      public float backSpeed, forwardSpeed, normalSpeed;
    }

    [SerializeField, NotNull] JointTarget[] joints = new JointTarget[0];

    public void setJointTarget(TargetType target) {
      foreach (var t in joints) {
        // JointMotor2D is a struct, so it is copied, edited and written back; editing
        // t.joint.motor in place would not reach the joint.
        var motor = t.joint.motor;
        motor.motorSpeed =
          target == TargetType.BACK ? t.backSpeed : target == TargetType.FORWARD ? t.forwardSpeed : t.normalSpeed;
        t.joint.motor = motor;
      }
    }
  }
}

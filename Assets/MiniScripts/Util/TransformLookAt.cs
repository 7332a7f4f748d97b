/*
 * Each frame turns lookingObject toward a target picked by targetType: the lookAt transform, which
 * ChangeTarget can replace, or the player's car bodies. Inspect shows lookAt only in Transform
 * mode.
 */
using AdvancedInspector;
using Assets.Code;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class TransformLookAt : MonoBehaviour, IMB_Update {
    public enum TargetType {Transform, Player}
    [SerializeField] private TargetType targetType;
    [SerializeField, NotNull] private Transform lookingObject;
    [SerializeField, Inspect("TargetTypeCheck")] private Transform lookAt;

    public void Update() {
      if (TargetTypeCheck()) { lookingObject.LookAt(lookAt); return; }
      // Player mode aims at each item of PlayScreen.carInstance in turn, so the last car's body
      // sets the final rotation; with no cars the rotation is left as it is.
      foreach (var car in PlayScreen.carInstance) {
        var target = TargetTypeCheck() ? lookAt : car.body.transform;
        lookingObject.LookAt(target);
        
      }
    }

    public void ChangeTarget(Transform target) {
      lookAt = target;
    }

    bool TargetTypeCheck() => targetType == TargetType.Transform ? true : false;
  }
}

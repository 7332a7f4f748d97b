/*
 * In Awake gives the attached SkeletonAnimation a random SkeletonDataAsset; the integer
 * Random.Range excludes its upper bound, so every index can be picked.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.validations;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(SkeletonAnimation))]
  class RandomSkeletonData : MonoBehaviour, IMB_Awake {
    [SerializeField, NonEmpty] private SkeletonDataAsset[] dataAsset;

    public void Awake() {
      GetComponent<SkeletonAnimation>().skeletonDataAsset = dataAsset[Random.Range(0, dataAsset.Length)];
    }
  }
}

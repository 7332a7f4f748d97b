using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code.Spine {
  //Put this on a spineboy object that has skins and it will pick a different skin than default 
  [RequireComponent(typeof(SkeletonAnimation))]
  public class SpineRandomSkin : MonoBehaviour {
    internal void Start() {
      var sa = GetComponent<SkeletonAnimation>();
      var skins = sa.skeleton.data.skins;
      // The integer Range excludes its maximum, so this picks from 1 to Count-1. It needs at least
      // two skins.
      var skinIndex = UnityEngine.Random.Range(1, skins.Count); //skip default skin
      var dup = sa.skeleton.data;
      sa.skeleton = new global::Spine.Skeleton(dup);
      sa.skeleton.SetSkin(skins.Items[skinIndex]);
    }
  }
}

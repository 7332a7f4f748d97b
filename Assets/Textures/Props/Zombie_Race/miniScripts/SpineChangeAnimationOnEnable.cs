/*
 * Each time it is enabled, picks a random name from animationNames and sets it on a Spine
 * SkeletonAnimation one frame later. It uses the assigned reference, or else a SkeletonAnimation
 * found on the same object. If neither exists, it logs the object's path instead.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using System;
using UnityEngine;
using Spine.Unity;

namespace Assets.Textures.Props.Zombie_Race.miniScripts
{
    class SpineChangeAnimationOnEnable : MonoBehaviour, IMB_OnEnable
    {
        public SkeletonAnimation skeletonAnimation;

        [SpineAnimation()]
        public string[] animationNames;

        public void OnEnable()
        {
            if (!skeletonAnimation)
            {
                SkeletonAnimation sa = gameObject.GetComponent<SkeletonAnimation>();

                if (sa)
                {
                    WaitForNextFrame(sa);
                }
                else Debug.LogError("No skeleton animation for : " + getRecursiveNames(gameObject.transform));

                return;
            }

            WaitForNextFrame(skeletonAnimation);
        }

        private void WaitForNextFrame(SkeletonAnimation sa)
        {
            // The integer Random.Range excludes its upper bound, so the index runs from 0 to
            // Length - 1.
            ASync.NextFrame(this, () => sa.AnimationName = animationNames[UnityEngine.Random.Range(0, animationNames.Length)]);
        }

        /// <summary>
        /// Builds "object &lt;- parent &lt;- ... &lt;- root" for the error message.
        /// </summary>
        string getRecursiveNames(Transform transform) => transform.parent == null ? transform.gameObject.name : transform.gameObject.name + " <- " + getRecursiveNames(transform.parent);
    }
}

/*
 * Each time it is enabled, gives the sibling SkeletonAnimation a random time scale between
 * random.x and random.y, which is 0.8 to 1.2 by default.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using Spine.Unity;
using System;
using UnityEngine;

namespace Assets.Textures.Props.Zombie_Race.miniScripts
{
    [RequireComponent(typeof(SkeletonAnimation))]
    class SpineRandomTimeScale : MonoBehaviour, IMB_Awake, IMB_OnEnable
    {
        [SerializeField]
        private Vector2 random = new Vector2(0.8f, 1.2f);

        private SkeletonAnimation skeletonAnimation;

        public void OnEnable()
        {
            skeletonAnimation.timeScale = UnityEngine.Random.Range(random.x, random.y);
        }

        /// <summary>
        /// Awake runs before the first OnEnable, so the reference is cached before it is used.
        /// </summary>
        public void Awake()
        {
            skeletonAnimation = gameObject.GetComponent<SkeletonAnimation>();
        }
    }
}

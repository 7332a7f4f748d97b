/*
 * When enabled, passes each configured pair's ignore flag to Physics2D, so the listed collider
 * pairs stop or resume colliding with each other. Pairs are applied in array order, so a later
 * entry for the same pair wins.
 */
using UnityEngine;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;

namespace Assets.MiniScripts.Util
{
    class IgnoreCollision : MonoBehaviour, IMB_OnEnable
    {
        [SerializeField, NotNull, CreateDerived]
        Colliders[] colliders;

        [System.Serializable]
        struct Colliders
        {
            [SerializeField, NotNull]
            public Collider2D collider1;

            [SerializeField, NotNull]
            public Collider2D collider2;

            /// <summary>
            /// False turns collision between the pair back on rather than leaving it unchanged.
            /// </summary>
            [SerializeField]
            public bool ignore;
        }

        public void OnEnable()
        {
            foreach(Colliders col in colliders)
            {
                Physics2D.IgnoreCollision(col.collider1, col.collider2, col.ignore);
            }
        }
    }
}

/*
 * A component holding a serialized colour field, with an OnDrawGizmos callback that has no
 * statements.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.MiniScripts.Util
{
    class DrawBoxCollider2DInInspector : MonoBehaviour, IMB_OnDrawGizmos
    {
        [SerializeField]
        private Color drawColor;

        public void OnDrawGizmos()
        {

        }
    }
}

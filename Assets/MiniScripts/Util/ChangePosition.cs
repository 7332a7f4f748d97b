/*
 * Moves the configured object to the world position of whichever Transform is passed to
 * MoveToPosition.
 */
using UnityEngine;

namespace Assets.MiniScripts.Util
{
    class ChangePosition : MonoBehaviour
    {

        [SerializeField]
        private Transform objectToMove;

        public void MoveToPosition(Transform transform)
        {
            objectToMove.position = transform.position;
        }
    }
}

/*
 * Level block component holding start, end and spawn markers. In the editor it shows an inspector
 * error when a marker is missing or not a direct child, keeps the markers' Z at 0, and draws a red
 * death line when selected.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Code.LevelBlocks {
    public class LevelBlockBinding : MonoBehaviour, IMB_OnValidate, IMB_OnDrawGizmosSelected {
        
        /// <summary>
        /// Vertical offset from the start marker's Y at which the death line is drawn; the default
        /// puts it 40 units below.
        /// </summary>
        public float deathOffset = -40;

        /// <summary>
        /// The Help attribute calls errorMsg to decide what message, if any, to show beside each
        /// field.
        /// </summary>
        [AdvancedInspector.Help("errorMsg")] public Transform startPos;
        [AdvancedInspector.Help("errorMsg")] public Transform endPos;
        [AdvancedInspector.Help("errorMsg")] public Transform spawnPos;

        /// <summary>
        /// Returns null when there is nothing to report. Missing references are checked first
        /// because isParent reads the marker's parent.
        /// </summary>
        AdvancedInspector.HelpItem errorMsg() {
            if (refNotSet) {
                return new AdvancedInspector.HelpItem(
                    AdvancedInspector.HelpType.Error,
                    "Missing references"
                );
            }
            var foundRef = isParent(startPos) && isParent(endPos) && isParent(spawnPos);
            
            if (!foundRef) {
                return new AdvancedInspector.HelpItem(
                    AdvancedInspector.HelpType.Error,
                    "One of the fields parent is not this object"
                );
            }

            return null;
        }

        /// <summary>
        /// Accepts only the immediate parent, not a more distant ancestor.
        /// </summary>
        bool isParent(Transform trans) {
            return trans.parent == transform;
        }

        /// <summary>
        /// Runs on each inspector change, keeping all three markers on the Z = 0 plane.
        /// </summary>
        public void OnValidate() {
            resetAxisZ(startPos);
            resetAxisZ(endPos);
            resetAxisZ(spawnPos);
        }

        static void resetAxisZ(Transform trans) {
            // Unset markers are skipped, and the position is written only when Z is actually off
            // zero.
            if (trans != null && trans.position.z != 0) {
                var newPosition = new Vector3(trans.position.x, trans.position.y, 0);
                trans.position = newPosition;
            }
        }

        bool refNotSet => startPos == null || endPos == null || spawnPos == null;

        public void OnDrawGizmosSelected() {
            if (startPos == null || endPos == null) return;
            var startPosition = startPos.position;
            var endPosition = endPos.position;
            // Both ends use the start marker's Y and Z; only X follows the end marker. Example:
            // start (0, 5), end (100, 20), offset -40 gives a line from (0, -35) to (100, -35).
            var deathBarrierStart = new Vector3(startPosition.x, startPosition.y + deathOffset, startPosition.z);
            var deathBarrierEnd = new Vector3(endPosition.x, startPosition.y + deathOffset, startPosition.z);
            Debug.DrawLine(deathBarrierStart, deathBarrierEnd, Color.red);
        }
    }
}

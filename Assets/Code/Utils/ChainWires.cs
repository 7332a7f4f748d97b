/*
 * Places each wire between a point on previousObject and a point on this object, with both points
 * given in local space. The wire goes to the midpoint, is turned to lie along the span, and gets
 * scaleX times the span length as its X scale. For example, points 4 apart with scaleX 0.25 give
 * scale.x 1. Nothing happens without previousObject.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.Code.Utils
{
    [AdvancedInspector(true)]
    public class ChainWires : MonoBehaviour {
        [System.Serializable]
        public class Data {
            [Expandable(false)]
            public Transform wire;
            public Vector3 position;
            public Vector3 otherPosition;
            public float scaleX;
        }

        [Expandable(false)]
        public Transform previousObject;

        public Data[] wires;

        void Start() {
            align();
        }

        [Inspect]
        void align() {
            if (previousObject == null) return;

            foreach (var data in wires) {
                var otherPos = previousObject.TransformPoint(data.otherPosition);
                var mPos = transform.TransformPoint(data.position);
                var position = otherPos + (mPos - otherPos) * 0.5f;
                data.wire.position = position;
                // LookRotation points Z along the span, and the −90° turn about Y brings local X
                // onto it.
                data.wire.rotation = Quaternion.LookRotation(mPos - otherPos) * 
                                     Quaternion.Euler(0, -90, 0);
                var scale = data.wire.localScale;
                scale.x = data.scaleX * (mPos - otherPos).magnitude;
                data.wire.localScale = scale;
            }
        }
    }
}

/*
 * Builds a hinged chain of segments bodies at Start: the assigned body is cloned segments − 1
 * times and itself becomes the last segment. The first segment is pinned to startPoint, and each
 * later segment hangs from the previous one. The last segment is tied to endPoint, or to endObject
 * when that is set. With segments at 1, the single body gets both the start hinge and the end
 * hinge; with 0 or less, nothing is built.
 */
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Utils {
  public class BridgeGenerator : MonoBehaviour {
    [SerializeField] int segments;
    [SerializeField] Vector2 anchor = new Vector2(1f, 0f);
    [NotNull, SerializeField] Transform startPoint, endPoint;
    [NotNull, SerializeField] Rigidbody2D body;
    [SerializeField] UnityOptionRigidbody2D startObject, endObject;

    void Start() {
      if (!body) {
        Log.error("Body not assigned to bridge: " + name);
        return;
      }

      Rigidbody2D previous = null;
      // Each segment is hinged at −anchor to the previous segment's +anchor. With anchor (1, 0), a
      // segment's left end at local (−1, 0) joins the previous segment's right end at (1, 0).
      var wantedAnchor = new Vector2(-anchor.x, -anchor.y);
      for (var i = 1; i <= segments; i++) {
        var segment = body;
        
        if (i != segments) 
          segment = Instantiate(body);

        if (i == 1) {
          var sHinge = segment.gameObject.AddComponent<HingeJoint2D>();
          sHinge.autoConfigureConnectedAnchor = false;
          sHinge.anchor = wantedAnchor;
          // Without a connected body, the connected anchor is a world point; when startObject is
          // set, it is replaced by startPoint in that body's local space.
          sHinge.connectedAnchor = startPoint.position;

          foreach (var startB in startObject.value) {
            sHinge.connectedBody = startB;
            sHinge.connectedAnchor = startB.transform.InverseTransformPoint(startPoint.position);
          }
        }
        else {
          var pHinge = segment.gameObject.AddComponent<HingeJoint2D>();
          pHinge.autoConfigureConnectedAnchor = false;
          pHinge.connectedBody = previous;
          pHinge.anchor = wantedAnchor;
          pHinge.connectedAnchor = anchor;
        }
        if (i == segments) {
          if (endObject.isSome) {
            var endB = endObject.value.__unsafeGetValue;
            var eHinge = endB.gameObject.AddComponent<HingeJoint2D>();
            eHinge.autoConfigureConnectedAnchor = false;
            eHinge.connectedBody = segment;
            // The end hinge goes on the end object itself, with its anchor at endPoint in the
            // object's space, and joins the last segment at anchor.
            eHinge.anchor = endB.transform.InverseTransformPoint(endPoint.position);
            eHinge.connectedAnchor = anchor;
          }
          else {
            var eHinge = segment.gameObject.AddComponent<HingeJoint2D>();
            eHinge.autoConfigureConnectedAnchor = false;
            eHinge.anchor = anchor;
            eHinge.connectedAnchor = endPoint.position;
          }
        }

        segment.transform.SetParent(body.transform.parent, false);

        previous = segment;
      }
    }
  }
}

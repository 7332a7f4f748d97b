/*
 * Widens a trail with the object's speed, easing its width each frame toward a target between
 * trailWidthRange.min and max.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.Code.Pony {
  public class PonyTrailSizer : MonoBehaviour {
    public TrailRenderer trail;
    public RangeFloat trailWidthRange;
    public float maxMoveSpeed;
    public float changeSpeed;

    Vector3 lastPos;

    public void OnEnable() {  // ensure that lastPos is correct before LateUpdate()
      this.lastPos = this.transform.position;

      this.trail.startWidth = this.trailWidthRange.min;
    }

    public void OnDisable() {
      this.trail.startWidth = this.trailWidthRange.min;
    }

    public void LateUpdate() {
      // Frames with no elapsed time are skipped, since the speed would divide by zero.
      if(Mathf.Approximately(Time.deltaTime, 0f)) return;

      var pos = this.transform.position;
      var moveSpeed = (pos - this.lastPos).magnitude / Time.deltaTime;
      this.lastPos = pos;

      var lastWidth = this.trail.startWidth;
      // Speed 5 with maxMoveSpeed 10 targets the middle of the range; Lerp clamps, so any speed
      // beyond maxMoveSpeed targets max.
      this.trail.startWidth = trail.endWidth = Mathf.Lerp(
        lastWidth,
        Mathf.Lerp(this.trailWidthRange.min, this.trailWidthRange.max, moveSpeed / this.maxMoveSpeed),
        Time.deltaTime * this.changeSpeed
      );
    }
  }

}

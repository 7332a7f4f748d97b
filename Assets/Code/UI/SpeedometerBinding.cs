/*
 * Turns a percentage set from outside into a needle angle, smoothing it with a moving average and
 * adding random twitch near the top of the range.
 */
using System.Linq;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using Collection = System.Collections.ICollection;
using UnityEngine;

namespace Assets.Code.UI {
  public class SpeedometerBinding : MonoBehaviour, IMB_Awake, IMB_Update {
    
    [SerializeField] float zRotationMin = 135, zRotationMax = -135;
    [SerializeField] float twitchOverPercentage = 0.95f, twitchAngleMax = 5f;

    [SerializeField, NotNull] Transform arrow;

    [SerializeField, Range(1, 1000)] [Help(HelpType.Info, "Over how many frames should target percentage be averaged.\n\nSetting this to 1 turns averaging off, while increasing it smooths out arrow movement")]
    int averageOverFrames = 30;

    [System.NonSerialized, Inspect]
    public float targetPercentage;

    float[] framePercentages;
    int currentFrame;

    public void Awake() {
      // The buffer size is fixed here, and until the buffer fills its zero entries pull the
      // average down: a target of 1 on the first of 30 frames averages to about 0.033.
      framePercentages = new float[averageOverFrames];
    }

    public void Update() {
      // With the defaults, 0.5 gives 0 degrees and 1 gives between -140 and -135, because Lerp
      // clamps the percentage to 0..1 and up to 5 degrees of twitch is subtracted at or above
      // 0.95.
      var averageTargetPercentage = calculateAverage();

      // Twitching
      var twitch = averageTargetPercentage >= twitchOverPercentage
          ? Random.Range(0.0f, twitchAngleMax)
          : 0;

      // new angle -> min_angle -> max_angle * (progress_percent) - angle_twitch
      var angle = Mathf.Lerp(zRotationMin, zRotationMax, averageTargetPercentage) - twitch;

      arrow.localEulerAngles = new Vector3(0, 0, angle);
    }

    /**
     * Moves /framePercentages/ array and calculates the average percentage over averageOverFrames frames
     */
    float calculateAverage() {
      // The index advances before each write, so the oldest slot is overwritten, and averaging
      // over 1 frame simply returns the target.
      currentFrame = (currentFrame +1) % averageOverFrames;
      framePercentages[currentFrame] = targetPercentage;
      return framePercentages.Average();
    }
  }
}

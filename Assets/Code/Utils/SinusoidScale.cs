/*
 * Pulses the object's scale around its Awake scale by 1 + amplitude·sin, one cycle per period
 * seconds, offset by timeShift cycles. Amplitude 0.05 swings between 0.95 and 1.05. Disabling
 * restores the Awake scale.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.Code.Utils {
  public class SinusoidScale : MonoBehaviour, IMB_Awake, IMB_Update, IMB_OnDisable {
    [SerializeField] float amplitude = 0.05f;
    [SerializeField] float period = 1;

    Vector3 initialScale;
    float timeShift;

    public void setTimeShift(float timeShift) => this.timeShift = timeShift;

    public void Awake() => initialScale = transform.localScale;

    public void Update() =>
      transform.localScale = initialScale * (1 + amplitude * Mathf.Sin((Time.time / period + timeShift) * 2 * Mathf.PI));

    public void OnDisable() => transform.localScale = initialScale;
  }
}

/*
 * Moves a shared integer one unit at a time toward a target, spreading the steps evenly over the
 * given duration. update is meant to run once per frame: it raises ping before each step and
 * raises done and returns true once the target is reached.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace Assets.Code.Currency {
  public class TimerData {
    private readonly int target;
    private readonly float rate;
    private readonly Ref<int> currentValue;
    private float delta;

    public event Action ping;
    public event Action done;

    public TimerData(Ref<int> currentValue, int target, float timerDuration = 2f) {
      this.currentValue = currentValue;
      this.target = target;
      delta = 0;
      // This is seconds per unit step: 2 s from 0 to 20 gives 0.1 s. If the value already equals
      // the target the float division yields infinity, and the first update finishes at once.
      rate = timerDuration / Mathf.Abs(currentValue.value - target);
    }

    public bool update() {
      if (currentValue.value == target) {
        done?.Invoke();
        return true;
      }

      delta += Time.deltaTime;
      // Several steps can happen in one frame when frame time exceeds the rate, and leftover time
      // carries over through delta.
      while (delta > rate && currentValue.value != target) {
        ping?.Invoke();
        currentValue.value += Math.Sign(target - currentValue.value);
        delta -= rate;
      }

      return false;
    }
  }
}

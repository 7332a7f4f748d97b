/*
 * Abstract contract for car visual animators: one call for menu display, one per physics step with
 * car state.
 */
using UnityEngine;

namespace Assets.Code.CarVisuals {

  public abstract class CarAnimationBase : MonoBehaviour {
    public abstract void inMenuUpdate();
    public abstract void update(BaseCar car, BaseCar.DriveMode driveMode, int lastWheelCollision);
  }
}

/*
 * Makes a wheel sprite follow its physics wheel. init records the sprite's local position, the
 * wheel's offset from the body, and the difference between them. Each late update copies the
 * wheel's rotation. It rotates the current offset into body axes and adds that difference. It then
 * limits how far the sprite may move from its start. In the menu, rotateWheelsInMenu spins the
 * sprite by the given degrees.
 */
using UnityEngine;

namespace Assets.Code {
    public class WheelSprite : MonoBehaviour {
        protected Rigidbody2D carWheel;
        protected Vector3 spriteToRealDiff;
        protected Vector3 initialPos;
        protected Vector3 initialPhysicsPos;

        protected BaseCar car;

        public float maxWheelDist = 0.8f;

        public virtual WheelSprite init(Rigidbody2D carWheel, BaseCarWithWheels car) {
            this.carWheel = carWheel;
            this.car = car;
            this.initialPos = this.transform.localPosition;
            this.initialPhysicsPos = this.currentWheelRelativePos();
            this.spriteToRealDiff = this.transform.localPosition - this.currentWheelRelativePos();
            return this;
        }

        public virtual void rotateWheelsInMenu(float ammount) {
            transform.Rotate(new Vector3(0, 0, ammount));
        }

        /// <summary>
        /// World-space offset from the body to the wheel; MultiplyVector later drops translation
        /// and applies only rotation and scale.
        /// </summary>
        protected Vector3 currentWheelRelativePos() {
            return this.carWheel.transform.position - this.car.body.transform.position;
        }

        public virtual void onLateUpdate(bool wheelPositionsLocked) {
            this.transform.localRotation = this.carWheel.transform.localRotation;

            Matrix4x4 mat = this.car.body.transform.worldToLocalMatrix;
            this.transform.localPosition = this.spriteToRealDiff + mat.MultiplyVector(this.currentWheelRelativePos());
            
            // Limits travel from the start: with maxWheelDist 0.8, an offset of (1, 0) becomes
            // (0.8, 0); locked positions force the start position.
            this.transform.localPosition = this.initialPos + Vector3.ClampMagnitude(this.transform.localPosition - this.initialPos, wheelPositionsLocked ? 0 : this.maxWheelDist);
        }
    }
}

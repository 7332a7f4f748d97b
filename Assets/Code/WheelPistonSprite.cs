/*
 * A wheel sprite that slides only along the line from its starting position toward anchor. Each
 * late update takes the wheel's offset from the body, turned into body axes, and projects its
 * change from the initial offset onto that line. It neither rotates nor reads
 * wheelPositionsLocked.
 */
using UnityEngine;

namespace Assets.Code {
    public class WheelPistonSprite : WheelSprite {
        public Transform anchor;
        private Vector3 direction;

        public override WheelSprite init(Rigidbody2D carWheel, BaseCarWithWheels car) {
            base.init(carWheel, car);
            // Unit direction from the sprite's initial local position to the anchor; init must run
            // after anchor is set.
            this.direction = (this.anchor.localPosition - this.initialPos).normalized;
            return this;
        }

        public override void rotateWheelsInMenu(float ammount) {

        }

        public override void onLateUpdate(bool wheelPositionsLocked) {
            Matrix4x4 mat = this.car.body.transform.worldToLocalMatrix;
            var rotatedWheelPos = mat.MultiplyVector(this.currentWheelRelativePos());

            var projection = Vector2.Dot(rotatedWheelPos - this.initialPhysicsPos, this.direction);
            transform.localPosition = this.initialPos + this.direction * projection;
        }
    }
}

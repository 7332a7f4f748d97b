/*
 * Serializable per-car tuning values with inspector defaults: button sprite, wheel friction,
 * acceleration, top speed and tilt.
 */
using UnityEngine;

namespace Assets.Code {
    [System.Serializable]
    public class CarAdvancedStats  {
        public Sprite buttonImage;
        public float wheelsFriction = 4;
        public float acceleration = 80;
        public float maxSpeed = 80;
        public float tilt = 250;
    }
}

/*
 * Runs a car's driving physics and sets up what that physics needs. init must run first. It
 * collects the motorised wheel, hinge and slider joints and finds the left wheel hinge. It also
 * subscribes to collision streams whose callbacks write lastWheelLeftCollision, doMud and
 * framesSinceRBCollision, and only then calls the base init. On each call, updatePhysicsInner caps
 * speed, scales motor speed by optional modifiers and drives the joint motors. It then pushes the
 * body, marks the car lost when it stays flipped without moving, feeds the mud particles from
 * those callback fields, and applies tilt torque.
 */
using System;
using System.Linq;
using AdvancedInspector;
using Spine.Unity;
using UnityEngine;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Cars;

namespace Assets.Code {
    [AdvancedInspector(true)]
    public class Car : BaseCarWithWheels
    {
        /// <summary>
        /// Motorised WheelJoint2D children; their motor speed is the negative of the hinge joints'
        /// motor speed.
        /// </summary>
        private WheelJoint2D[] wheelJoints;
        /// <summary>
        /// Hinge joints that already use a motor and whose object name contains "wheel"
        /// (case-sensitive).
        /// </summary>
        private HingeJoint2D[] hingeJoints;
        private SliderJoint2D[] sliders;

        /// <summary>
        /// The last motorised wheel hinge whose lowercased name contains "left"; the lower-speed
        /// and mud options need such a hinge to exist.
        /// </summary>
        private HingeJoint2D leftWheelJoint;
        
        /// <summary>
        /// Base motor speed before boost and modifiers; its sign is flipped for reverse.
        /// </summary>
        public float wheelSpeed = 1500;
        public float wheelForce = 50;
        /// <summary>
        /// Horizontal world force added while driving and not flipped, scaled by speedModifier and
        /// by direction.
        /// </summary>
        public float forceRight = 100;
        public Vector2 relativeForce = Vector2.zero;
        /// <summary>
        /// Torque applied only while its sign differs from the current spin, including when the
        /// body is not spinning.
        /// </summary>
        public float rotationForce;

        /// <summary>
        /// When on, motor speed fades linearly to zero over the last smoothMaxSpeedWindow units
        /// below calculatedMaxSpeed.
        /// </summary>
        [SerializeField] private bool smoothMaxSpeed = false; 
        [Inspect("smoothMaxSpeedOn")]
        [SerializeField] private float smoothMaxSpeedWindow = 5; 

        /// <summary>
        /// Seconds a flipped car may go without moving before it is marked lost.
        /// </summary>
        [SerializeField] private float cantMoveDelaySeconds = 4; 
        [SerializeField] private float movingVelocityThreshold = 3; 

        /// <summary>
        /// Referenced by name in the Inspect attributes above.
        /// </summary>
        private bool smoothMaxSpeedOn { get { return smoothMaxSpeed; } }
        
        [Inspect("isMotorcycleOn")]
        [SerializeField] private bool useLegacyWheelParticles = true;

        /// <summary>
        /// Counts updatePhysicsInner calls since any child rigidbody last collided; it is reset
        /// only for a real player.
        /// </summary>
        int framesSinceRBCollision;

        /// <summary>
        /// When on, motor speed below smoothSpeedupThreshold forward velocity ramps from
        /// smoothSpeedupRatio up to full.
        /// </summary>
        [SerializeField] private bool smoothSpeedup = false; 
        [Inspect("smoothSpeedupOn")]
        [SerializeField] private float smoothSpeedupThreshold = 0; 
        [Inspect("smoothSpeedupOn")]
        [SerializeField] private float smoothSpeedupRatio = 0.1f;

        private bool smoothSpeedupOn { get { return smoothSpeedup; } }

        /// <summary>
        /// When on, a joint already turning past its motor target is let coast instead of being
        /// held at the target.
        /// </summary>
        [SerializeField] private bool disableMotorOnHighSpeed = false;
        
        /// <summary>
        /// When the left wheel has not touched anything for lowerSpeedDelay seconds and spin is
        /// high, motor speed is multiplied by lowerSpeedRatio.
        /// </summary>
        [SerializeField] private bool lowerSpeedWhenFrontWheelNotTouching = false;
        [Inspect("lowerSpeedOn")]
        [SerializeField] float lowerSpeedDelay = 0.1f;
        [Inspect("lowerSpeedOn")]
        [SerializeField] float lowerSpeedAngularVelocityThreshold = 20f;
        [Inspect("lowerSpeedOn")]
        [SerializeField] float lowerSpeedRatio = 0.5f;

        /// <summary>
        /// Time.fixedTime of the left wheel's last enter or stay collision; it is only updated when
        /// the lower-speed option is on at init.
        /// </summary>
        private float lastWheelLeftCollision;
        private float lastMoveTime;

        private bool lowerSpeedOn { get { return lowerSpeedWhenFrontWheelNotTouching; } }

        [Header("Stop when button is released")]
        [SerializeField] private bool brakeWhenReleased = false;
        [SerializeField, Inspect("brakeWhenReleasedOn")] protected float brakeWheelForce = 50f;

        private bool brakeWhenReleasedOn { get { return brakeWhenReleased; } }

        /// <summary>
        /// Set by a left-wheel terrain collision; each update reads it and clears it.
        /// </summary>
        private bool doMud;
        private ParticleSystem mudParticles;

        public override void updatePhysicsInner(BaseCar.DriveMode driveMode, float tilt, bool wheelsInAir) {
            // Full speed magnitude in both axes, not just x.
            float absoluteXVelocity = body.velocity.magnitude;
            float forwardVelocity = calcForwardVelocity();
            float angularVelocity = body.angularVelocity;
            // Captured before the speed cap can rewrite driveMode to Nothing, so only real absence
            // of input brakes.
            bool brakeWhenReleasedDelayed = driveMode == BaseCar.DriveMode.Nothing && brakeWhenReleased;

            // Sounds receive the requested mode, not the capped one.
            driveModeForSounds = driveMode;

            // Past calculatedMaxSpeed, input toward the current x direction is dropped; input
            // against it still drives.
            if(driveMode == BaseCar.DriveMode.AccelerateForward) {
                if(body.velocity.x > 0 && absoluteXVelocity > calculatedMaxSpeed) driveMode = BaseCar.DriveMode.Nothing;
            }
            else if(driveMode == BaseCar.DriveMode.AccelerateBackward) {
                if(body.velocity.x < 0 && absoluteXVelocity > calculatedMaxSpeed) driveMode = BaseCar.DriveMode.Nothing;
            }

            // -- BEGIN: Calculate speed modifiers --
            float speedModifier = 1, angularSpeedModifier = 1;
            if(driveMode != DriveMode.Nothing && smoothMaxSpeed) {
                float maxSpeedMin = calculatedMaxSpeed - smoothMaxSpeedWindow;
                if(absoluteXVelocity > maxSpeedMin) {
                    // Example: max 20, window 5 gives maxSpeedMin 15; at speed 17, Lerp(1,0,0.4)
                    // is 0.6, and from 20 up Lerp clamps it to 0.
                    speedModifier = Mathf.Lerp(1, 0, (absoluteXVelocity - maxSpeedMin) / smoothMaxSpeedWindow);
                }
            }
            if(driveMode != DriveMode.Nothing && smoothSpeedup && forwardVelocity < smoothSpeedupThreshold) {
                // Example: threshold 10, ratio 0.1, forward 5 gives Lerp(0.1,1,0.5) = 0.55, and
                // the smaller modifier wins; with threshold 0 this only applies when moving
                // backward, giving the ratio.
                speedModifier = Math.Min(speedModifier, Mathf.Lerp(smoothSpeedupRatio, 1, forwardVelocity / smoothSpeedupThreshold));
            }
            // Applies whatever the drive mode; only positive angular velocity above the threshold
            // counts.
            if(lowerSpeedWhenFrontWheelNotTouching && Time.fixedTime - lastWheelLeftCollision > lowerSpeedDelay && angularVelocity > lowerSpeedAngularVelocityThreshold) {
                angularSpeedModifier = Math.Min(angularSpeedModifier, lowerSpeedRatio);
            }
            // -- END --

            float wheelSpeedValue = driveMode != BaseCar.DriveMode.Nothing ? wheelSpeed * calculatedBoost * speedModifier * angularSpeedModifier : 0f;
            // wheelSpeedValue is wheelSpeed × boost × both modifiers, or 0 without input; for
            // example 1500×1×0.6×1 = 900 becomes −900 in reverse.
            if(driveMode == BaseCar.DriveMode.AccelerateBackward) wheelSpeedValue *= -1;

            float currentWheelForce = wheelForce;
            bool driveModeNotNothing = driveMode != BaseCar.DriveMode.Nothing;
            // Braking overrides the computed speed and forces the motors on, so the wheels resist
            // rolling.
            if(brakeWhenReleasedDelayed) {
                wheelSpeedValue = 0f;
                currentWheelForce = brakeWheelForce;
                driveModeNotNothing = true;
            }

            foreach (var c in wheelJoints) {
                var m = c.motor;
                m.motorSpeed = -wheelSpeedValue;
                m.maxMotorTorque = currentWheelForce;
                // JointMotor2D is a struct, so the edited copy must be written back.
                c.motor = m;

                bool useMotor = driveModeNotNothing;
                // Until startedDriving, motors stay on regardless of input.
                if (!startedDriving) {
                    useMotor = true;
                    m.motorSpeed = 0;
                } else {
                    // Driving forward, the wheel-joint target is negative, so a joint speed below
                    // it means spinning faster than wanted.
                    if (!brakeWhenReleasedDelayed && disableMotorOnHighSpeed && c.jointSpeed < -wheelSpeedValue) {
                        useMotor = false;
                    }
                }
                c.useMotor = useMotor;
            }
            foreach (var c in hingeJoints) {
                var m = c.motor;
                m.motorSpeed = wheelSpeedValue;
                m.maxMotorTorque = currentWheelForce;
                c.motor = m;

                bool useMotor = driveModeNotNothing;
                if (!startedDriving) {
                    useMotor = true;
                    m.motorSpeed = 0;
                } else {
                    if (!brakeWhenReleasedDelayed && disableMotorOnHighSpeed && c.jointSpeed > wheelSpeedValue) {
                        useMotor = false;
                    }
                }
                c.useMotor = useMotor;
            }
            // Slider motor values are computed from translation, but each slider motor is switched
            // off on every call.
            foreach (var c in sliders) {
                var m = c.motor;
                m.maxMotorTorque = 100;
                m.motorSpeed = c.jointTranslation * 100;
                c.motor = m;
                c.useMotor = false;
            }

            // The brake case set driveModeNotNothing to true, so it is excluded here explicitly.
            if(driveModeNotNothing && !brakeWhenReleasedDelayed) {
                if(!flippedOver) {
                    // Example: forceRight 100, speedModifier 0.6, reverse gives −60 on world x;
                    // angularSpeedModifier is not applied.
                    body.AddForce(new Vector2(forceRight * speedModifier * (driveMode == BaseCar.DriveMode.AccelerateBackward ? -1 : 1), 0));
                    if(relativeForce != Vector2.zero) {
                        body.AddRelativeForce(relativeForce, ForceMode2D.Force);
                    }
                    // Example: rotationForce 5 is applied at angular velocity −30 or 0, and not at
                    // +30.
                    if(
                        !Mathf.Approximately(rotationForce, 0) &&
                        Math.Sign(rotationForce) != Math.Sign(angularVelocity)
                    ) {
                        body.AddTorque(rotationForce);
                    }
                }
            }

            framesSinceRBCollision += 1;

            // Fast motion, or more than 10 calls without any body contact (for example when
            // airborne), counts as moving; for non-real players the counter is never reset.
            if(body.velocity.magnitude >= movingVelocityThreshold || framesSinceRBCollision > 10) {
                lastMoveTime = Time.fixedTime;
            }

            // Marks lost once flipped and the later of lastMoveTime and a moment derived from
            // lastWheelCollision is over cantMoveDelaySeconds ago.
            if(flippedOver && Time.time - Math.Max(Time.time - lastWheelCollision * Time.fixedDeltaTime, lastMoveTime) > cantMoveDelaySeconds) {
                lost = true;
            }

            if(isMotorcycleOn && mudParticles && useLegacyWheelParticles) { // Mud
                var mud = mudParticles.emission;
                mud.enabled = doMud;
                // Emission follows the last terrain touch; the rate is left wheel speed over 5, so
                // a jointSpeed of −400 gives 80.
                mud.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Abs(leftWheelJoint.jointSpeed) / 5);
                // Cleared so mud needs a fresh terrain collision before the next update.
                doMud = false;
            }

            // Tilt torque is added only while spin in that direction is under maxTiltSpeed.
            if(tilt > 0) {
                if(body.angularVelocity < maxTiltSpeed)
                    body.AddTorque(tilt * tiltStrength);
            }
            else if(tilt < 0) {
                if(body.angularVelocity > -maxTiltSpeed)
                    body.AddTorque(tilt * tiltStrength);
            }
        }

        protected float calcForwardVelocity() {
            // Signed speed along the body's local right axis; negative when rolling backward.
            return Vector3.Dot(body.transform.right.normalized, body.velocity);
        }

        public override void init(
            bool realPlayer,
            Option<WorldBinding.PlayerHp> startingHealth,
            Option<Tpl<Cars.CarBinding, CarSprites, UnityEngine.Audio.AudioMixerGroup>> carSpritesOpt,
            Models.LevelNumber levelNumber
        )
        {
            var car = gameObject;
            // Only joints whose motor is enabled in the prefab are driven; the rest are left
            // alone.
            wheelJoints = car.GetComponentsInChildren<WheelJoint2D>().Where(c => c.useMotor).ToArray();
            hingeJoints = car.GetComponentsInChildren<HingeJoint2D>().Where(c => c.useMotor && c.gameObject.name.Contains("wheel")).ToArray();
            foreach(var hingeJoint in hingeJoints) {
                string name = hingeJoint.gameObject.name.ToLower();
                // The name check is case-insensitive here; if several hinges match, the last one
                // wins.
                if(name.Contains("left")) {
                    leftWheelJoint = hingeJoint;
                }
            }
            sliders = car.GetComponentsInChildren<SliderJoint2D>().Where(c => c.useMotor).ToArray();

            if(lowerSpeedWhenFrontWheelNotTouching) {
                // EnsureComponent supplies the collision observer if the wheel has none.
                leftWheelJoint.gameObject.EnsureComponent<Utils.Collision2DObs>().collisionEnterStay.subscribe(c => lastWheelLeftCollision = Time.fixedTime);
            }

            if(isMotorcycleOn && useLegacyWheelParticles) { // Mud
                mudParticles = gameObject.getComponentInChildren<ParticleSystem>(true);
                // Playback starts here; updatePhysicsInner then toggles emission on each call.
                if(mudParticles) mudParticles.Play();

                leftWheelJoint.gameObject.EnsureComponent<Utils.Collision2DObs>().collisionEnterStay.subscribe(c => {
                    // Only contacts with the terrain layer produce mud.
                    if(c.gameObject.layer == (int) SRLayers.Terrain) {
                        doMud = true;
                    }
                });
            }

            if(realPlayer) {
                // The collision streams of every child rigidbody are merged, so any contact resets
                // framesSinceRBCollision.
                var rbs = gameObject.GetComponentsInChildren<Rigidbody2D>();
                var joinedColls = rbs
                   .map(b => b.gameObject.EnsureComponent<Utils.Collision2DObs>().collisionEnterStay)
                   .joinAll();
                joinedColls.subscribe(c => {
                    framesSinceRBCollision = 0;
                });
            }

            // Runs after the joints and subscriptions are ready.
            base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
        }
    }
}

/*
 * Drives a car through motorised wheel joints and tilt torque, and tracks whether a run avoids
 * head hits. init gathers the motor joints and watches headHit, createSprites copies the car
 * binding's stats onto force, tilt limits and wheel friction, and updatePhysicsInner turns each
 * step's drive mode and tilt into motor settings, torque and joint targets. perfectRun can only be
 * cleared after initAdvanced has supplied the play state.
 */
using System;
using System.Linq;
using Assets.Code.CarVisuals;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code {
    [AdvancedInspector.AdvancedInspector(true)]
    public class AdvancedCar : BaseCarWithWheels {
        [SerializeField] private float wheelSpeed = 1500f;
        [SerializeField] private float wheelForce = 50f;
        [SerializeField] private bool disableMotorOnHighSpeed = false;
        
        /// <summary>
        /// The collider's shared material is cloned before editing, because changing the shared
        /// asset itself would alter friction for every collider that uses it.
        /// </summary>
        private static void changeMaterialFriction(float newFriction, Rigidbody2D wheel) {
            var collider = wheel.GetComponent<Collider2D>();
            var material = Instantiate(collider.sharedMaterial);
            material.friction = newFriction;
            collider.sharedMaterial = material;
        }

        /// <summary>
        /// Holds only the joints that had useMotor set when init ran; switching useMotor off later
        /// does not remove a joint from this list.
        /// </summary>
        private HingeJoint2D[] hingeJoints;

        //Extra options

        [System.NonSerialized]
        public readonly RxRef<bool> perfectRun = new RxRef<bool>(true);

        [SerializeField]
        private Advanced.BikerJointSettings jointSettings;
        
        [System.NonSerialized]
        public readonly RxRef<float> tilt = new RxRef<float>(0f);

        public override void updatePhysicsInner(DriveMode driveMode, float tilt, bool wheelsInAir) {
            var currentVel = body.velocity.magnitude;
            // The speed cap only cuts drive while moving towards positive x; above
            // calculatedMaxSpeed the step is treated as coasting.
            if (body.velocity.x > 0 && currentVel > this.calculatedMaxSpeed) {
                driveMode = DriveMode.Nothing;
            }
            
            bool motorsOn = (driveMode != DriveMode.Nothing);
            // Forward gives a negative velocity, and the motor speed below is its negation: with
            // wheelSpeed 1500 and boost 1, forward sets motorSpeed 1500, backward -1500 and no
            // input 0.
            float velocity = -wheelSpeed * calculatedBoost;
            if (driveMode == DriveMode.AccelerateBackward) velocity *= -1;
            if (!motorsOn) velocity = 0;

            // Torque is added only while the spin in the tilt's direction is below maxTiltSpeed,
            // so holding tilt cannot push the body past that rate.
            if (startedDriving) {
                if(tilt > 0) {
                    if(body.angularVelocity < this.maxTiltSpeed) {
                        body.AddTorque(tilt * this.tiltStrength);
                    }
                } else if(tilt < 0) {
                    if(body.angularVelocity > -this.maxTiltSpeed) {
                        body.AddTorque(tilt * this.tiltStrength);
                    }
                }

                if (jointSettings) {
                    // The 0.3 dead zone on each side keeps small tilt values in the NORMAL target.
                    if(tilt > 0.3f) {
                        this.jointSettings.setJointTarget(Advanced.BikerJointSettings.TargetType.BACK);
                    } else if(tilt < -0.3f) {
                        this.jointSettings.setJointTarget(Advanced.BikerJointSettings.TargetType.FORWARD);
                    } else {
                        this.jointSettings.setJointTarget(Advanced.BikerJointSettings.TargetType.NORMAL);
                    }
                }
            }
            
            // Before driving starts, every motor stays on at speed 0 with full wheelForce, which
            // holds the wheels instead of letting them roll.
            bool leaveMotorsToMatchWheels = !startedDriving;
            
            for (int i = 0; i < hingeJoints.Length; ++i) {
                var hj = hingeJoints[i];
                var motor = hj.motor;
                motor.motorSpeed = -velocity;
                motor.maxMotorTorque = this.wheelForce;
                var newMotorState = motorsOn;
                // Forward example: with a target of 1500 and a joint turning at 1800, the motor is
                // switched off rather than braking the wheel back down.
                if (this.disableMotorOnHighSpeed && hj.jointSpeed > -velocity) {
                    newMotorState = false;
                }

                if (leaveMotorsToMatchWheels) {
                    newMotorState = true;
                    motor.motorSpeed = 0;
                }

                hj.motor = motor;
                hj.useMotor = newMotorState;
            }

            // The parameter shadows this field; subscribers get each step's input tilt, including
            // steps before driving starts.
            this.tilt.value = tilt;
        }

        public override void init(bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth, Option<Tpl<Cars.CarBinding, CarSprites, AudioMixerGroup>> carSpritesOpt, Models.LevelNumber levelNumber) {
            hingeJoints = gameObject.GetComponentsInChildren<HingeJoint2D>().Where(c => c.useMotor).ToArray();
            // A head hit clears perfectRun only while the state is PLAYING; until initAdvanced
            // sets playState, hits are ignored.
            this.headHit.subscribeWhileAlive(gameObject, _ => {
                if (this.playState != null && this.playState.value == Screens.PlayScreen.PlayState.PLAYING) {
                    this.perfectRun.value = false;
                }
            });
            
            base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
        }

        protected override CarSprites createSprites(Cars.CarBinding carBinding, CarSprites carSpritesPrefab, AudioMixerGroup carAudioGroup) {
            var sprites = base.createSprites(carBinding, carSpritesPrefab, carAudioGroup);
            // A binding of another type logs an error and keeps the current settings; the sprites
            // are still returned.
            var opt = F.opt(carBinding as Cars.AdvancedCarBinding);
            if (opt.isNone) {
                com.beltelor.LORVARELLib.Logger.Log.error($"Car {carBinding.name} should be {nameof(Cars.AdvancedCarBinding)}");
            }
            // The stats overwrite the serialized wheelForce and the tilt limits, so the inspector
            // values only remain for bindings that are not AdvancedCarBinding.
            foreach (var acb in opt) {
                var stats = acb.stats;
                this.wheelForce = stats.acceleration;
                this.maxTiltSpeed = stats.maxSpeed;
                this.tiltStrength = stats.tilt;
                changeMaterialFriction(stats.wheelsFriction, leftWheel);
                changeMaterialFriction(stats.wheelsFriction, rightWheel);
            }

            return sprites;
        }

        private IRxVal<Screens.PlayScreen.PlayState> playState;

        public void initAdvanced(IRxVal<Screens.PlayScreen.PlayState> state) {
            this.playState = state;
        }

        /// <summary>
        /// Values are read at call time, so flips or hits after the call are not included.
        /// </summary>
        public Models.LevelCompletedAdvancedData toLevelCompletedData() =>
            new Models.LevelCompletedAdvancedData(backflips.value, frontflips.value, perfectRun.value);
    }
}

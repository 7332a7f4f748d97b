/*
 * Drives a boat-like body from BaseCar.updatePhysics each step. It caps speed, applies motor force
 * at motorTrigger's position only while that trigger is active and the hull is upright, and adds a
 * horizontal push when upright and not spinning. Tilt adds torque up to an angular speed limit.
 * When flipped and stuck longer than cantMoveDelaySeconds, it tweens the rotation back to zero;
 * init seeds lastOK before base init so this timer counts from spawn.
 */
using System;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Functional;
using DG.Tweening;
using DG.Tweening.Core;
using JetBrains.Annotations;
using UnityEngine;
using System.Linq;
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Utils;
using Smooth.Pools;
using TypeSafe;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine.Audio;

namespace Assets.Code {
    [AdvancedInspector(true)]
    class BoatCar : BaseCar {

        #pragma warning disable 0649, 0414
        [SerializeField] private Trigger2DStay motorTrigger = null;
        [SerializeField] private float forceRight = 100f;
        [SerializeField] private float motorForce = 100f;
        [SerializeField] private bool smoothMaxSpeed = false;
        [SerializeField] private float smoothMaxSpeedWindow = 5;
        [SerializeField] private float rotationThreshold = 80;
        [SerializeField] private float cantMoveDelaySeconds = 4;
        [SerializeField] private float movingVelocityThreshold = 5;
        [SerializeField] private ParticleSystem motorParticles = null;
        [SerializeField] private Transform particlesParent = null;
        #pragma warning restore 0649, 0414
        /// <summary>
        /// lastMoveTime is the last time speed reached movingVelocityThreshold; lastOK is the last
        /// time the hull was upright or a recovery started.
        /// </summary>
        private float lastMoveTime;
        float lastOK;
        
        /// <summary>
        /// Called once per physics step by BaseCar.updatePhysics after the speed cap is updated.
        /// </summary>
        protected override void updatePhysicsInner(DriveMode driveMode, float tilt) {
            var velocity = body.velocity.magnitude;

            // Clamp to max speed.
            if (body.velocity.x > 0 && velocity > calculatedMaxSpeed) driveMode = DriveMode.Nothing;

            // Smoothing example: calculatedMaxSpeed 30, window 5 gives 25; at velocity 27.5 the
            // force factor is Lerp(1, 0, 0.5) = 0.5.
            var velocityToUse = 1f;
            var accelerate = driveMode != DriveMode.Nothing;
            if (accelerate && smoothMaxSpeed) {
                var smoothMaxVelocity = calculatedMaxSpeed - smoothMaxSpeedWindow;
                if (velocity > smoothMaxVelocity) {
                    velocityToUse = Mathf.Lerp(1, 0, (velocity - smoothMaxVelocity) / smoothMaxSpeedWindow);
                }
            }
            // Backward input negates both the motor force and the horizontal push.
            velocityToUse *= driveMode == DriveMode.AccelerateBackward ? -1 : 1;

            var rotation = body.transform.eulerAngles.z;
            flippedOver = !(rotation < 90f) && !(rotation > 270f);

            var motorEmission = motorParticles.emission;
            if (accelerate && motorTrigger.triggerActive && !flippedOver) {
                // Motor force points along the trigger's local right axis, normalised.
                var motorVector = ((Vector2)motorTrigger.transform.TransformDirection(Vector3.right)).normalized;
                body.AddForceAtPosition(
                    motorVector * (motorForce * velocityToUse),
                    motorTrigger.transform.position
                );
                motorEmission.enabled = true;
            }
            else {
                motorEmission.enabled = false;
            }

            // Keeps the particle parent unrotated in world space whatever the hull does.
            var rotationConstraint = particlesParent.eulerAngles;
            rotationConstraint.z = 0;
            particlesParent.eulerAngles = rotationConstraint;

            var spinning = Mathf.Abs(body.angularVelocity) > rotationThreshold;

            if (accelerate && !flippedOver && !spinning) {
                body.AddForce(new Vector2(forceRight * velocityToUse, 0));
            }
            // Counts as moving whenever speed reaches the threshold.
            if(body.velocity.magnitude>=movingVelocityThreshold) {
                lastMoveTime = Time.time;
            }
            // Timer for when we tip over, but are still able to go forward slowing down
            if (!flippedOver) {
                lastOK = Time.time;
            } else {
                // Uses the later of lastOK and lastMoveTime: flipped at t=10 but moving until 12
                // with delay 4 triggers after 16. Resetting lastOK stops a new tween starting
                // every step.
                if (Time.time - Mathf.Max(lastOK, lastMoveTime) > cantMoveDelaySeconds) {
                    lastOK = Time.time;
                    // Tweens the body rotation, taken modulo 360, to 0 over one second via
                    // MoveRotation.
                    DOTween.To(
                        () => body.rotation % 360,
                        f => body.MoveRotation(f),
                        0f,
                        1f
                    );
                }
            }

            // Torque is added only while angular velocity in the tilt's direction is below
            // maxTiltSpeed.
            if (tilt > 0) {
                if (body.angularVelocity < maxTiltSpeed) {
                    body.AddTorque(tilt * tiltStrength);
                }
            }
            else if (tilt < 0) {
                if (body.angularVelocity > -maxTiltSpeed) {
                    body.AddTorque(tilt * tiltStrength);
                }
            }
        }

        public override void init(bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth, Option<Tpl<CarBinding, CarSprites, AudioMixerGroup>> carSpritesOpt, LevelNumber levelNumber) {
            // Starts the stuck timer from spawn time rather than zero.
            lastOK = Time.time;
            base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
        }
    }
}

/*
 * Makes the car behave as a pony. Before base init, the saved pony skin is loaded and applied to
 * the Spine animation. On each physics call it chooses a jump, run or idle animation from ground
 * contact, input and forward speed. It adds torque to turn the body back when its tilt leaves the
 * configured range. Only the forward-input flag is then handed on to Car's driving logic.
 */
using System;
using AdvancedInspector;
using Spine.Unity;
using UnityEngine;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code {
    [AdvancedInspector(true)]
    class PonyCar : Car {
        [Header("Pony stuff")]
        [SerializeField] SkeletonAnimation ponyAnimation;
        [SpineAnimation()] public string runAnimation;
        [SpineAnimation()] public string idleAnimation;
        [SpineAnimation()] public string jumpAnimation;
        [SerializeField] private float velocityAnimationScale = 1f;
        [SerializeField] private float idleanimationMaxSpeed = 1f;

        [SerializeField] private float minRotation = -45.0f;
        [SerializeField] private float maxrotation = 45.0f;

        [SerializeField] private float rotateBackForce = 50f;

        /// <summary>
        /// Car audio is turned off for the pony.
        /// </summary>
        public override bool disableCarAudio { get { return true; } }


        public override void updatePhysicsInner(DriveMode driveMode, float tilt, bool wheelsInAir) {

            var forwardVelocity = calcForwardVelocity();
            if(wheelsInAir) {
                ponyAnimation.timeScale = 1f;
                ponyAnimation.AnimationName = jumpAnimation;
            }
            else {
                if(Mathf.Abs(forwardVelocity) > idleanimationMaxSpeed || driveMode == DriveMode.AccelerateForward) {
                    // Play speed follows signed forward velocity, so pressing forward from a
                    // standstill gives timeScale 0 and a frozen run.
                    ponyAnimation.timeScale = forwardVelocity * velocityAnimationScale;
                    ponyAnimation.AnimationName = runAnimation;
                }
                else {
                    ponyAnimation.timeScale = 1f;
                    ponyAnimation.AnimationName = idleAnimation;
                }
            }

            // Rotating pony back when it tilts too far.
            var currentRotation = body.transform.localEulerAngles.z;
            // Maps the 0–360 angle to −180–180; for example, 350 becomes −10.
            if(currentRotation > 180f) currentRotation -= 360;

            // Example with a −45 to 45 range: at 50 the torque is −50, and at −50 it is +50, each
            // pushing back toward the range.
            if(currentRotation < minRotation || currentRotation > maxrotation){
                float force = -rotateBackForce;
                if(currentRotation < minRotation) force = -force;
                body.AddTorque(force);
            }

            // Passes on only whether forward is pressed, through BaseCar.driveMode with false as
            // its second argument.
            base.updatePhysicsInner(BaseCar.driveMode(driveMode == DriveMode.AccelerateForward, false), tilt, wheelsInAir);
        }
        
        public override void init(
            bool realPlayer,
            com.beltelor.LORVARELLib.Functional.Option<WorldBinding.PlayerHp> startingHealth,
            Option<Tpl<Assets.Code.Cars.CarBinding, CarSprites, UnityEngine.Audio.AudioMixerGroup>> carSpritesOpt,
            Models.LevelNumber levelNumber
        ) {
            var skin = Screens.PonyCustomizeScreen.ponySkin;
            // The skin is read from prefs and applied before base init runs.
            skin.readPrefs();
            skin.apply(ponyAnimation);
            base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
        }
    }
}

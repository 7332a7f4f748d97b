using System;
using System.Collections;
using System.Linq;
using Assets.Code.CarVisuals;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine.Events;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Sounds;
using Spine.Unity;

namespace Assets.Code {
    public class CarSprites : MonoBehaviour, IMB_OnDrawGizmosSelected {
        private const float WHEEL_BOTTOM = 2.45f;

        [NotNull] public CarAnimationBase[] carAnimations = new CarAnimationBase[0];

        [SerializeField, NotNull] private UnityOptionGameObject leftWheelOpt;
        [SerializeField, NotNull] private UnityOptionGameObject rightWheelOpt;
        public Vector2 iconOffset;
        public float iconScaleFactor = 1f;

        [SerializeField]
        [FormerlySerializedAs("carSelectSound")]
        SoundInfo _carSelectSound;

        public Option<SoundInfo> carSelectSound => F.opt(_carSelectSound);

        [SerializeField] Material customBikerMaterial;

        public CarAudio customAudio;

        [SerializeField]
        bool emitWhileOnlyMovingForward;


        [SerializeField, NotNull, Tooltip("Particles that will be enabled on next frame")]
        ParticleSystem[] particles = new ParticleSystem[0];

        [SerializeField] bool emissionRateBasedOnSpeed;

        [SerializeField, AdvancedInspector.Inspect(nameof(useEmissionRateBasedOnSpeed))]
        float emissionRateModifier = 1f;
        bool useEmissionRateBasedOnSpeed => emissionRateBasedOnSpeed;

        [SerializeField, NotNull] UnityEvent onInitialize = new UnityEvent();

        BaseCar car;

        // Internal.
        Option<WheelSprite> leftWheelSprite;
        Option<WheelSprite> rightWheelSprite;
        Option<UnityEngine.Coroutine> fadingCoroutine;

        public enum AnimatorClampType : byte {
            NonClamped = 0,
            ClampedToZero = 1,
            Mirrored = 2,
        }

        public enum AnimatorSpeedType : byte {
            LeftWheelRotation = 0,
            BodyVelocityX = 1,
        }

        public void init(BaseCar car, AudioMixerGroup carAudioGroup) {
            this.car = car;

            if (customBikerMaterial != null) {
                var spriteRenderers = car.GetComponentsInChildren<SpriteRenderer>();
                foreach (var spriteRenderer in spriteRenderers) {
                    spriteRenderer.sharedMaterial = customBikerMaterial;
                }
            }

            transform.parent = car.body.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            foreach (var scale in car.spritesScale.value) {
                transform.localScale *= scale;
                transform.localPosition = new Vector3(0, -WHEEL_BOTTOM * (1f - scale));
            }

            foreach (var offset in car.spritesOffset.value) {
                transform.localPosition += offset.toVector3();
            }

            foreach(var baseCarWithWheels in F.opt(car as BaseCarWithWheels)) {
                leftWheelSprite = leftWheelOpt.value
                    .map(go => go.EnsureComponent<WheelSprite>().init(baseCarWithWheels.leftWheel, baseCarWithWheels));
                rightWheelSprite = rightWheelOpt.value
                    .map(go => go.EnsureComponent<WheelSprite>().init(baseCarWithWheels.rightWheel, baseCarWithWheels));
            }

            foreach (var particles in this.particles) {
                var emission = particles.emission;
                emission.enabled = false;
                particles.gameObject.SetActive(false);
                this.NextFrame(() => {
                    particles.gameObject.SetActive(true);
                    emission.enabled = true;
                    particles.Play();
                });
            }

            if (customAudio) {
                customAudio.init(car, carAudioGroup);
            }

            onInitialize.Invoke();
        }

        public void rotateWheels(float amount) {
            foreach (var animation in carAnimations) {
                animation.inMenuUpdate();
            }

            foreach(var sprite in leftWheelSprite) sprite.rotateWheelsInMenu(amount);
            foreach(var sprite in rightWheelSprite) sprite.rotateWheelsInMenu(amount);
        }

        public void initMenu() {
            leftWheelSprite = leftWheelOpt.value.map(go => go.EnsureComponent<WheelSprite>());
            rightWheelSprite = rightWheelOpt.value.map(go => go.EnsureComponent<WheelSprite>());
        }

        public void lateUpdate(bool wheelPositionsLocked, BaseCar.DriveMode driveMode, int lastWheelCollision) {
            if (car == null) return;

            foreach (var sprite in leftWheelSprite) sprite.onLateUpdate(wheelPositionsLocked);
            foreach (var sprite in rightWheelSprite) sprite.onLateUpdate(wheelPositionsLocked);

            foreach (var animation in carAnimations) {
                animation.update(car, driveMode, lastWheelCollision);
            }

            foreach (var pSystem in particles) {
                var emission = pSystem.emission;

                if (emitWhileOnlyMovingForward)
                    emission.enabled = (driveMode == BaseCar.DriveMode.AccelerateForward);

                if (emissionRateBasedOnSpeed)
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(car.body.velocity.magnitude * emissionRateModifier);
            }
        }

        public void fadeOut(float time) {
            fadeAllSpritesAndSkeletons(0, time);
        }

        public void fadeIn(float time) {
            fadeAllSpritesAndSkeletons(1, time);
        }

        void fadeAllSpritesAndSkeletons(float targetAlpha, float time) {
            var spriteRenderers = GetComponentsInChildren<SpriteRenderer>(includeInactive:true);
            var skeletonAnimations = GetComponentsInChildren<SkeletonAnimation>(includeInactive:true);
            var spriteColorOpt = spriteRenderers.get(0).map(a => a.color).orElse(skeletonAnimations.get(0).map(a => a.Skeleton.GetColor()));

            foreach (var spriteColor in spriteColorOpt) {
                foreach(var coroutine in fadingCoroutine) StopCoroutine(coroutine);
                fadingCoroutine = StartCoroutine(spriteAndSkeletonAlphaFade(spriteRenderers, skeletonAnimations, spriteColor.a, targetAlpha, time)).some();
            }
        }

        IEnumerator spriteAndSkeletonAlphaFade(SpriteRenderer[] srArray, SkeletonAnimation[] spineArray, float from, float to, float time) {
            var elapsedTime = 0f;
            while (elapsedTime < time) {
                elapsedTime += Time.deltaTime;
                var alpha = Mathf.Lerp(from, to, elapsedTime / time);
                foreach (var sr in srArray) {
                    sr.color = sr.color.withAlpha(alpha);
                }

                foreach (var spine in spineArray) {
                    spine.skeleton.SetColor(spine.skeleton.GetColor().withAlpha(alpha));
                }

                yield return null;
            }
        }

        public void OnDrawGizmosSelected() {
            var pos = transform.position;
            Gizmos.DrawLine(pos + new Vector3(-4, -WHEEL_BOTTOM), pos + new Vector3(4, -WHEEL_BOTTOM));
        }

        [AdvancedInspector.Inspect, UsedImplicitly]
        private void calculateOffsets() {
            this.recordEditorChanges("Calculate Offsets");
            var spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
            if (spriteRenderers.Any()) {
                var bounds = new Bounds(transform.position, Vector3.zero);
                foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
                    var sWSize = spriteRenderer.sprite.rect.width / spriteRenderer.sprite.pixelsPerUnit
                                 * spriteRenderer.transform.lossyScale.x;
                    var sHSize = spriteRenderer.sprite.rect.height / spriteRenderer.sprite.pixelsPerUnit
                                 * spriteRenderer.transform.lossyScale.y;

                    var spriteBounds =
                        new Bounds(spriteRenderer.transform.position, new Vector3(sWSize, sHSize));
                    bounds.Encapsulate(spriteBounds);
                }

                iconOffset = (Vector2) (transform.position - bounds.center);
            }
        }
    }

    public class WheelPistonSprite : WheelSprite {
        public Transform anchor;
        private Vector3 direction;

        public override WheelSprite init(Rigidbody2D carWheel, BaseCarWithWheels car) {
            base.init(carWheel, car);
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

        protected Vector3 currentWheelRelativePos() {
            return this.carWheel.transform.position - this.car.body.transform.position;
        }

        public virtual void onLateUpdate(bool wheelPositionsLocked) {
            this.transform.localRotation = this.carWheel.transform.localRotation;

            Matrix4x4 mat = this.car.body.transform.worldToLocalMatrix;
            this.transform.localPosition = this.spriteToRealDiff + mat.MultiplyVector(this.currentWheelRelativePos());
            
            this.transform.localPosition = this.initialPos + Vector3.ClampMagnitude(this.transform.localPosition - this.initialPos, wheelPositionsLocked ? 0 : this.maxWheelDist);
        }
    }

    [AdvancedInspector.AdvancedInspector(true)]
    public class AdvancedCar : BaseCarWithWheels {
        [SerializeField] private float wheelSpeed = 1500f;
        [SerializeField] private float wheelForce = 50f;
        [SerializeField] private bool disableMotorOnHighSpeed = false;
        
        private static void changeMaterialFriction(float newFriction, Rigidbody2D wheel) {
            var collider = wheel.GetComponent<Collider2D>();
            var material = Instantiate(collider.sharedMaterial);
            material.friction = newFriction;
            collider.sharedMaterial = material;
        }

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
            if (body.velocity.x > 0 && currentVel > this.calculatedMaxSpeed) {
                driveMode = DriveMode.Nothing;
            }
            
            bool motorsOn = (driveMode != DriveMode.Nothing);
            float velocity = -wheelSpeed * calculatedBoost;
            if (driveMode == DriveMode.AccelerateBackward) velocity *= -1;
            if (!motorsOn) velocity = 0;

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
                    if(tilt > 0.3f) {
                        this.jointSettings.setJointTarget(Advanced.BikerJointSettings.TargetType.BACK);
                    } else if(tilt < -0.3f) {
                        this.jointSettings.setJointTarget(Advanced.BikerJointSettings.TargetType.FORWARD);
                    } else {
                        this.jointSettings.setJointTarget(Advanced.BikerJointSettings.TargetType.NORMAL);
                    }
                }
            }
            
            bool leaveMotorsToMatchWheels = !startedDriving;
            
            for (int i = 0; i < hingeJoints.Length; ++i) {
                var hj = hingeJoints[i];
                var motor = hj.motor;
                motor.motorSpeed = -velocity;
                motor.maxMotorTorque = this.wheelForce;
                var newMotorState = motorsOn;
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

            this.tilt.value = tilt;
        }

        public override void init(bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth, Option<Tpl<Cars.CarBinding, CarSprites, AudioMixerGroup>> carSpritesOpt, Models.LevelNumber levelNumber) {
            hingeJoints = gameObject.GetComponentsInChildren<HingeJoint2D>().Where(c => c.useMotor).ToArray();
            this.headHit.subscribeWhileAlive(gameObject, _ => {
                if (this.playState != null && this.playState.value == Screens.PlayScreen.PlayState.PLAYING) {
                    this.perfectRun.value = false;
                }
            });
            
            base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
        }

        protected override CarSprites createSprites(Cars.CarBinding carBinding, CarSprites carSpritesPrefab, AudioMixerGroup carAudioGroup) {
            var sprites = base.createSprites(carBinding, carSpritesPrefab, carAudioGroup);
            var opt = F.opt(carBinding as Cars.AdvancedCarBinding);
            if (opt.isNone) {
                com.beltelor.LORVARELLib.Logger.Log.error($"Car {carBinding.name} should be {nameof(Cars.AdvancedCarBinding)}");
            }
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

        public Models.LevelCompletedAdvancedData toLevelCompletedData() =>
            new Models.LevelCompletedAdvancedData(backflips.value, frontflips.value, perfectRun.value);
    }
}

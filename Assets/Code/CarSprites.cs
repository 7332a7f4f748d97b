/*
 * Attaches a car's visual rig to a BaseCar and keeps it in step with the car during play. init
 * parents the object under the car body, scales and offsets it, binds wheel objects to
 * WheelSprite, starts particles a frame later and sets up custom audio. Each lateUpdate then
 * forwards to the wheel sprites and animations and tunes particle emission from the drive mode and
 * body speed. Menu screens use initMenu and rotateWheels instead, and fadeIn/fadeOut run one
 * shared alpha fade over every child sprite and Spine skeleton.
 */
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
using Assets.Code.Sounds;
using Spine.Unity;

namespace Assets.Code {
    public class CarSprites : MonoBehaviour, IMB_OnDrawGizmosSelected {
        /// <summary>
        /// Local height below the pivot of the line the wheels stand on; init keeps that line in
        /// place when scaling, and the gizmo draws it.
        /// </summary>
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
        /// <summary>
        /// Fade currently running, kept so that a new fade can stop it first.
        /// </summary>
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
                // Assigns rather than adds, so only the last scale's shift remains. With scale
                // 0.8, y = -2.45 × 0.2 = -0.49; the wheel line, now at -1.96 locally, lands back
                // at -2.45.
                transform.localPosition = new Vector3(0, -WHEEL_BOTTOM * (1f - scale));
            }

            // Offsets are added after scaling, so they stack on the scale shift.
            foreach (var offset in car.spritesOffset.value) {
                transform.localPosition += offset.toVector3();
            }

            // Only cars with wheels get bound wheel sprites; for other cars both options keep
            // their earlier values.
            foreach(var baseCarWithWheels in F.opt(car as BaseCarWithWheels)) {
                leftWheelSprite = leftWheelOpt.value
                    .map(go => go.EnsureComponent<WheelSprite>().init(baseCarWithWheels.leftWheel, baseCarWithWheels));
                rightWheelSprite = rightWheelOpt.value
                    .map(go => go.EnsureComponent<WheelSprite>().init(baseCarWithWheels.rightWheel, baseCarWithWheels));
            }

            // Each system is hidden with emission off now, then shown, emitting and played on the
            // next frame.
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
            // Adds WheelSprite without binding it to a wheel, and car stays unset, so lateUpdate
            // does nothing on this path.
            leftWheelSprite = leftWheelOpt.value.map(go => go.EnsureComponent<WheelSprite>());
            rightWheelSprite = rightWheelOpt.value.map(go => go.EnsureComponent<WheelSprite>());
        }

        public void lateUpdate(bool wheelPositionsLocked, BaseCar.DriveMode driveMode, int lastWheelCollision) {
            // car is set only by init; before that, the per-frame work is skipped.
            if (car == null) return;

            foreach (var sprite in leftWheelSprite) sprite.onLateUpdate(wheelPositionsLocked);
            foreach (var sprite in rightWheelSprite) sprite.onLateUpdate(wheelPositionsLocked);

            foreach (var animation in carAnimations) {
                animation.update(car, driveMode, lastWheelCollision);
            }

            foreach (var pSystem in particles) {
                var emission = pSystem.emission;

                // With this flag, emission is on only while accelerating forward; without it,
                // lateUpdate leaves the enabled state as it is.
                if (emitWhileOnlyMovingForward)
                    emission.enabled = (driveMode == BaseCar.DriveMode.AccelerateForward);

                // Rate equals body speed times the modifier, e.g. speed 5 and modifier 2 give 10
                // particles per second.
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
            // The starting alpha comes from the first sprite renderer, or from the first skeleton
            // if there are no sprites; with neither, no fade starts.
            var spriteColorOpt = spriteRenderers.get(0).map(a => a.color).orElse(skeletonAnimations.get(0).map(a => a.Skeleton.GetColor()));

            foreach (var spriteColor in spriteColorOpt) {
                // Stopping the previous fade keeps two coroutines from writing alpha at once.
                foreach(var coroutine in fadingCoroutine) StopCoroutine(coroutine);
                fadingCoroutine = StartCoroutine(spriteAndSkeletonAlphaFade(spriteRenderers, skeletonAnimations, spriteColor.a, targetAlpha, time)).some();
            }
        }

        IEnumerator spriteAndSkeletonAlphaFade(SpriteRenderer[] srArray, SkeletonAnimation[] spineArray, float from, float to, float time) {
            var elapsedTime = 0f;
            // Mathf.Lerp clamps its ratio at 1, so the last frame sets the exact target. For time
            // 0.5 and frames of 0.2 s, the ratios are 0.4, 0.8, then 1. If time is zero or less,
            // the loop never runs and alpha is left unchanged.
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
            // Draws an 8-unit horizontal line at the wheel line, centered on the object.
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

                // For example, a bounds center 1 unit right of the object gives iconOffset (-1,
                // 0); without sprite renderers, the offset is left unchanged.
                iconOffset = (Vector2) (transform.position - bounds.center);
            }
        }
    }
}

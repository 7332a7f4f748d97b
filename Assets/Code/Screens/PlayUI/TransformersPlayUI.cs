/*
 * Play UI for the transforming car. One action button either transforms the car or, once
 * transformed, fires seeking projectiles. Init hooks its per-frame handler into the component's
 * update event and registers the removal with a tracker. It then finds the car's transforming
 * module, its optional sprite swapper and its optional projectile binding, and wires the button. A
 * reactive flag tracks whether the car is transformed, and every change of the flag updates mass,
 * icons, audio, sprites and the animation. The per-frame handler runs three timers: transform
 * time, transform cooldown and shot cooldown. It also moves a target marker over the nearest
 * target on screen.
 */
namespace Assets.Code.Screens.PlayUI {
  using CarVisuals;
  using Cars.Projectiles;
  using JetBrains.Annotations;
  using Models;
  using Screens.Bindings;
  using Sounds;
  using System;
  using Transformers;
  using com.beltelor.ObroVia.Components.Controller;
  using com.beltelor.LORVARELLib.Components;
  using com.beltelor.LORVARELLib.Components.Interfaces;
  using com.beltelor.LORVARELLib.Concurrent;
  using com.beltelor.LORVARELLib.dispose;
  using com.beltelor.LORVARELLib.Extensions;
  using com.beltelor.LORVARELLib.Functional;
  using com.beltelor.LORVARELLib.Logger;
  using com.beltelor.LORVARELLib.Reactive;
  using UI;
  using UnityEngine;
  using UnityEngine.UI;
  using static com.beltelor.LORVARELLib.Reactive.ObservableOps;

  public class TransformersPlayUI : StandardPlayUI, IMB_Update {
    #region Unity serialized fields

    [SerializeField, NotNull] private UIClickForwarder actionButton;
    [SerializeField, NotNull] private Image            transformImage;
    [SerializeField, NotNull] private Image            shootImage;
    [SerializeField, NotNull] private Image            transformationProgressImage;
    [SerializeField, NotNull] private Image            targetImage;

    /// <summary>
    /// Timings are in seconds: how long a transformation lasts, how long the car must wait before
    /// transforming again, and the minimum time between shots.
    /// </summary>
    [SerializeField] private float       transformationDuration = 10;
    [SerializeField] private float       transformationCooldown = 5;
    [SerializeField] private float       shootingCooldown       = 1;
    /// <summary>
    /// Delay before the transformed and untransformed sprites swap, so the swap can line up with
    /// the transformation animation.
    /// </summary>
    [SerializeField] private float       swapAnimationDelay;
    [SerializeField] private float       transformedMass = 2;
    [SerializeField] private SoundInfo   transformationSound;
    [SerializeField] private AudioClip   carAudio;

    #endregion

    private event Action onUpdate;
    /// <summary>
    /// Forwards Unity's Update to whichever handlers the Init has added.
    /// </summary>
    public void Update() => onUpdate?.Invoke();

    public new class Init : StandardPlayUI.Init {
      private readonly TransformersPlayUI backing;
      private readonly TargetAreaCollider targetAreaCollider;
      private readonly Camera camera;
      private readonly BaseCar car;

      protected readonly DisposableTracker tracker = new DisposableTracker();

      public void Dispose() => tracker.Dispose();

      public Init(TransformersPlayUI backing, StandardPlayUIConstructorParams parameters, Camera camera) : base(backing, parameters) {
        this.backing = backing;
        this.camera = camera;

        car = parameters.car;

        backing.onUpdate += onUpdate;
        tracker.track(new Subscription(() => {
          if (Log.isDebug) Log.rdebug($"Unsubscribing from handlers: {this}");
          backing.onUpdate -= onUpdate;
        }));

        // Looks for the transforming module under the car's sprites first, and falls back to the
        // car body.
        var transformationModule =
            car.carSprites.GetComponentInChildren<TransformingModule>().opt()
           .getOrElse(car.body.GetComponentInChildren<TransformingModule>());
        var transformationSprite =
          car.GetComponentInChildren<TransformingSprite>();

        // Keeps track of objects in the module's target area; both firing and the target marker
        // ask it for the closest one.
        targetAreaCollider = new TargetAreaCollider(transformationModule.colliderTargetArea, "Targetable");

        // The loop body runs once if a projectile binding is found under the car's sprites or on
        // the car, and not at all otherwise. Without one, the action button is never wired.
        foreach (var binding in car.carSprites.GetComponentInChildren<CarSeekingProjectileBinding>().opt()
                                   || car.GetComponentInChildren<CarSeekingProjectileBinding>().opt()) {

          // One particle instance is made per binding and placed at the shot position, then reused
          // by restarting it for each shot.
          var particles = binding.particlesPrefab.clone(null, null, binding.shotPosition.transform);
          particles.transform.position = binding.shotPosition.position;
          particles.gameObject.SetActive(false);

          // The same button does two jobs. When transformed and the shot cooldown has run out, it
          // fires. When untransformed and the transform cooldown has gone below zero, it
          // transforms. A press while transformed but still cooling down does nothing.
          Action onFireClick = () => {
            if (transformed.value && currentShootingCooldown <= 0) {
              if (Settings.soundsEnabled.value)
                foreach (var sound in binding.shootingSound.value) sound.play();

              particles.gameObject.SetActive(true);
              particles.time = 0;
              particles.Play();

              // Aims at the nearest target if there is one, otherwise at the module's fixed
              // non-seeking point. The two cases are carried as an Either: a Target on the left,
              // or a world position on the right.
              var whereIsTheShotFiredTo = targetAreaCollider.closestTarget(car.body.transform.position)
                  .fold(() => EitherBuilderExts.right(transformationModule.nonSeekingDirection.position).l<Target>(),
                        t => EitherBuilderExts.left(t).r<Vector3>());

              var projectile = Instantiate(binding.projectilePrefab);
              var projectileInit = new SeekingProjectileMovement.Init(
                projectile,
                whereIsTheShotFiredTo,
                binding.shotPosition.position
              );
              // On hit, the projectile's movement is disposed and its object is destroyed, if it
              // still exists.
              Action destroyProjectile = () => {
                  projectileInit.Dispose();
                  if (projectile) Destroy(projectile.gameObject);
              };

              projectileInit.onHit += destroyProjectile;
              currentShootingCooldown = backing.shootingCooldown;
            }  else if (currentTransformCoolDown < 0 && !transformed.value) {
              transformed.value = true;
              // A shot is available at once after transforming, and the transformation timer
              // starts at its full duration.
              currentShootingCooldown = 0;
              cooldownToEndTransformation = backing.transformationDuration;
            }
          };

          // The button also responds to the x and zero keys, and its enabled state follows the
          // base class's actionsActive flag.
          var button = new PlayUIButton(
            backing, new[] {backing.actionButton.gameObject},
            new[] {InputController.playerActions.x, InputController.playerActions.zeroKey},
            disabledChecker: () => actionsActive.value
          );
          button.onClick.subscribeWhileAlive(
            backing.actionButton.gameObject, _ => onFireClick()
          );
        }

        var multipleCarAnimationsOpt = car.carSprites.GetComponentInChildren<MultipleCarAnimations>().opt();
        string animName = null;

        car.carSprites.customAudio?.changeAudioClip(backing.carAudio);

        // Add event when transform state change
        var startingMass = car.body.mass;
        transformed.changesOpt().subscribeWhileAlive(backing.gameObject, isTransformedTpl => {
          var isTransformed = isTransformedTpl._2;
          // The first tuple item holds the previous value. When it is empty, the sprites swap at
          // once, and no sound or animation plays.
          var gotValue      = isTransformedTpl._1.isSome;
          var anim          = transformationModule.transformationAnimation;

          if (transformationSprite) ASync.WithDelay(gotValue ? backing.swapAnimationDelay : 0, () => {
            transformationSprite.transformedGO.SetActive(isTransformed);
            transformationSprite.untransformedGO.SetActive(!isTransformed);
          }, transformationSprite);

          // While transformed, the body uses transformedMass; otherwise it goes back to the
          // captured starting mass.
          car.body.mass = isTransformed ? backing.transformedMass : startingMass;

          backing.shootImage.gameObject.SetActive(isTransformed);
          backing.transformationProgressImage.gameObject.SetActive(isTransformed);
          backing.transformImage.gameObject.SetActive(!isTransformed);

          foreach (var multipleCarAnimations in multipleCarAnimationsOpt)
            multipleCarAnimations.isEnabled = isTransformed;

          // Transformed, the custom car audio gets no clip; untransformed, it plays carAudio
          // again.
          car.carSprites.customAudio?.changeAudioClip(isTransformed ? null : backing.carAudio);

          if (gotValue) {
            backing.transformationSound.playIfSet();
            anim.gameObject.SetActive(true);
            // The animation name is read on the first real change and reused for every later one.
            animName = animName ?? anim.AnimationName;

            anim.state.SetAnimation(0, animName, false);
          }
        });
      }

      /// <summary>
      /// All three start at zero. The transform cooldown must drop below zero, so transforming
      /// becomes possible after the first frame.
      /// </summary>
      private float currentTransformCoolDown, cooldownToEndTransformation, currentShootingCooldown;
      private readonly IRxRef<bool> transformed = RxRef.a(false);

      /// <summary>
      /// Only the active phase's timers count down: transform time and shot cooldown while
      /// transformed, the transform cooldown otherwise. With a duration of 10 and a cooldown of 5,
      /// transform time goes below zero after 10 seconds. The flag then clears, the cooldown
      /// restarts at 5, and the duration resets for the next time.
      /// </summary>
      private void onUpdate() {
        var delta = Time.deltaTime;
        if (transformed.value) {
          cooldownToEndTransformation -= delta;
          currentShootingCooldown     -= delta;
          // The fill shows the remaining share. After 3 of 10 seconds, elapsed is 3 and the fill
          // is 0.7.
          fillImage(backing.transformationProgressImage, backing.transformationDuration, backing.transformationDuration - cooldownToEndTransformation);
        }
        else {
          currentTransformCoolDown -= delta;
        }

        var transformTimeOver = cooldownToEndTransformation < 0;
        if (transformTimeOver) {
          transformed.value           = false;
          currentTransformCoolDown    = backing.transformationCooldown;
          cooldownToEndTransformation = backing.transformationDuration;
        }
        else {
          // This also runs while transformed. During that time the cooldown is not counting down,
          // so the icon keeps its last fill.
          fillImage(backing.transformImage, backing.transformationCooldown, currentTransformCoolDown);
        }

        // update target UI
        var closestTargetOpt = targetAreaCollider.closestTarget(car.body.transform.position);

        // The marker shows only while transformed and a target is in range.
        backing.targetImage.gameObject.SetActive(closestTargetOpt.isSome && transformed.value);
        if (closestTargetOpt.isSome && transformed.value) {
          var currentTarget = closestTargetOpt.get;
          var viewportPoint = camera.WorldToViewportPoint(currentTarget.transform.position);
          var targetImageRect = (RectTransform) backing.targetImage.transform;
          var parentSize      = ((RectTransform) targetImageRect.parent).rect.size;
          // Viewport coordinates from 0 to 1 are scaled to the parent rect. The y offset is
          // measured down from the top: with a parent 800 high, viewport y 0.25 gives -600, and
          // viewport y 1 gives 0.
          var xPosition       = viewportPoint.x * parentSize.x;
          var yPosition       = (viewportPoint.y - 1) * parentSize.y;
          targetImageRect.anchoredPosition = new Vector2(xPosition, yPosition);
        }
      }

      /// <summary>
      /// InverseLerp from cooldown to 0 gives 0 at the full cooldown and 1 at zero, clamped to that
      /// range. A cooldown of 5 with 2 remaining gives 0.6.
      /// </summary>
      private static void fillImage(Image image, float cooldown, float currentCooldown) =>
        image.fillAmount = Mathf.InverseLerp(cooldown, 0, currentCooldown);
    }
  }
}

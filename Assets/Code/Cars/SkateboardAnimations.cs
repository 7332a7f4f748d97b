/*
 * Drives a Spine skeleton's animation for a skateboard rider from reactive inputs. The base class
 * reports air and ground through the two subjects, and Init subscribes to them in its constructor.
 * Each report recomputes a SkateboardAnimState into the _animState ref. A change of that ref looks
 * up the state's AnimationData and writes its loop flag, animation name and time scale to
 * skeletonAnimation. An obstacle hit starts a timed sequence of AfterHitSway, KnockedDown and
 * StandingUp. The sequence is tracked by two optional timestamps shared between the hit handler
 * and the air and ground calculations.
 */
using AdvancedInspector;
using Assets.Code.CarVisuals;
using Assets.Code.Screens.PlayUI;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnyExts = com.beltelor.LORVARELLib.Extensions.AnyExts;
using ObservableOps = com.beltelor.LORVARELLib.Reactive.ObservableOps;
using F = com.beltelor.LORVARELLib.Functional.F;
using AnimationState = Spine.AnimationState;

namespace Assets.Code.Cars {
  public class SkateboardAnimations : MultipleCarAnimationsBase {
    /// <summary>
    /// Bridges the base-class air/ground hooks to Init, which subscribes to both in its
    /// constructor.
    /// </summary>
    private readonly Subject<BaseCar> setGround = new Subject<BaseCar>();
    private readonly Subject<BaseCar> setAir = new Subject<BaseCar>();

    [System.Serializable]
    private class AnimationData {
      [SpineAnimation] public string animation;
      public bool isLooping;
      public float timeScale = 1;
    }

    [SerializeField] private AnimationData jumpAnimation;
    [SerializeField] private AnimationData fallAnimation;
    [SerializeField] private AnimationData rideAnimation;
    [SerializeField] private AnimationData railingAnimation;
    [SerializeField] private AnimationData kickAnimation;
    [SerializeField] private AnimationData idleAnimation;
    [SerializeField] private AnimationData knockDownAnimation;
    [SerializeField] private AnimationData standUpAnimation;
    [SerializeField] private AnimationData afterHitSwayAnimation;
    /// <summary>
    /// One entry is picked at random each time the Trick state is resolved.
    /// </summary>
    [SerializeField] private AnimationData[] trickAnimations;
    [SerializeField] private RCTurboParticles invulnerabilityParticles;

    protected override void setInAirAnimation(BaseCar car) => setAir.push(car);
    protected override void setGroundAnimation(BaseCar car) => setGround.push(car);

    /// <summary>
    /// In the air, a vertical speed below this magnitude (in either direction) counts as the top of
    /// a jump and shows a trick.
    /// </summary>
    [SerializeField] private float trickVerticalVelocityThreshold = 0.2f;
    [SerializeField] private float swayAfterHitMinimalDuration = 0.5f;
    [SerializeField] private float waitToStandUpDur = 1f;

    /// <summary>
    /// The current velocity's position within velocityKickRange is mapped to the same position
    /// within kickDelayRange. With the defaults, 30 is halfway through 0–60 and gives a 1.25 s wait
    /// before the next kick.
    /// </summary>
    [SerializeField, Help(HelpType.Info, "Change these to adjust how often the player kicks when accelerating depending on velocity")]
    private FRange kickDelayRange = new FRange(.5f, 2f);
    [SerializeField, Help(HelpType.Info, "Change these to adjust how often the player kicks when accelerating depending on velocity")]
    private FRange velocityKickRange = new FRange(0, 60f);

    public class Init {
      private readonly SkateboardAnimations backing;
      private readonly IRxVal<bool> goPressed;
      private readonly IRxVal<bool> isRailing;
      private readonly IRxVal<float> velocity;

      /// <summary>
      /// Knock-down sequence state. fallDownStartTime is set by a hit. knockDownAnimStartTime is
      /// set once the rider is grounded after the minimal sway. Both return to None when the
      /// sequence ends.
      /// </summary>
      private Option<float> knockDownAnimStartTime = Option<float>.None;
      private Option<float> fallDownStartTime = Option<float>.None;

      private const float fallDownAnimDur = 0.50f;
      private const float standUpAnimDur = 0.6f;

      private readonly IRxRef<SkateboardAnimState> _animState =
        RxRef.a(SkateboardAnimState.Idle);
      public IRxVal<SkateboardAnimState> animState => _animState;

      private float nextKickTime;
      /// <summary>
      /// With the default waitToStandUpDur of 1, the sequence takes 0.5 + 0.6 + 1 = 2.1 s.
      /// </summary>
      private float totalKnockDownAnimDur => fallDownAnimDur + standUpAnimDur + backing.waitToStandUpDur;

      public Init(
        SkateboardAnimations backing, IRxVal<bool> goPressed, IRxVal<bool> isRailing,
        IObservable<Unit> obstacleHit, IRxVal<float> velocity, IRxVal<bool> isInvulnerable
      ) {
        this.backing = backing;
        this.goPressed = goPressed;
        this.isRailing = isRailing;
        this.velocity = velocity;

        obstacleHit.subscribe(_ => {
          // A hit is ignored while a sequence is already running or while invulnerable. This keeps
          // repeated hits from restarting the sway.
          if (fallDownStartTime.isNone && !isInvulnerable.value) {
            fallDownStartTime = Time.time.some();
            knockDownAnimStartTime = Option<float>.None;
          }
        });

        backing.setAir.subscribe(setInAirAnimation);
        backing.setGround.subscribe(setGroundAnimation);

        isInvulnerable.subscribe(inv => backing.invulnerabilityParticles.setEmission(inv));

        // t._2 holds the new state, and its animation settings are pushed to the skeleton.
        _animState.changesOpt().subscribe(t => {
          var newAnim = t._2;

          var animData = getAnimData(newAnim);
          backing.skeletonAnimation.loop = animData.isLooping;
          backing.skeletonAnimation.AnimationName = animData.animation;
          backing.skeletonAnimation.timeScale = animData.timeScale;
        });
      }

      /// <summary>
      /// Trick returns a random entry. If the trick array yields nothing, the break falls through
      /// to the idle animation, as does any unlisted state.
      /// </summary>
      private AnimationData getAnimData(SkateboardAnimState state) {
        switch (state) {
          case SkateboardAnimState.Idle: return backing.idleAnimation;
          case SkateboardAnimState.Kicking: return backing.kickAnimation;
          case SkateboardAnimState.Riding: return backing.rideAnimation;
          case SkateboardAnimState.Railing: return backing.railingAnimation;
          case SkateboardAnimState.Jumping: return backing.jumpAnimation;
          case SkateboardAnimState.Falling: return backing.fallAnimation;
          case SkateboardAnimState.Trick:
            foreach (var animData in backing.trickAnimations.random()) return animData;
            break;
          case SkateboardAnimState.AfterHitSway: return backing.afterHitSwayAnimation;
          case SkateboardAnimState.KnockedDown:
            return backing.knockDownAnimation;
          case SkateboardAnimState.StandingUp:
            return backing.standUpAnimation;
        }
        return backing.idleAnimation;
      }

      /// <summary>
      /// During a hit sequence that has not reached knock-down, the rider sways. After knock-down
      /// starts, the current state is kept. Otherwise, with the default threshold 0.2, a vertical
      /// speed of 0.1 gives Trick, +3 gives Jumping and −3 gives Falling.
      /// </summary>
      protected void setInAirAnimation(BaseCar car) {
        _animState.value =
          fallDownStartTime.isSome
            ? (knockDownAnimStartTime.isSome
              ? _animState.value
              : SkateboardAnimState.AfterHitSway)
          : Mathf.Abs(car.body.velocity.y) < backing.trickVerticalVelocityThreshold
            ? SkateboardAnimState.Trick
            : (car.body.velocity.y > 0 ? SkateboardAnimState.Jumping : SkateboardAnimState.Falling);
      }

      protected void setGroundAnimation(BaseCar car) {
        _animState.value = calculateGroundAnim(car);
      }

      /// <summary>
      /// First advances the knock-down timers, then picks a state by priority: hit sequence,
      /// railing, an unfinished kick, a new kick, then idle or riding. Timers advance only on
      /// grounded reports.
      /// </summary>
      private SkateboardAnimState calculateGroundAnim(BaseCar car) {
        // Example: a hit at t=10 with the 0.5 s sway minimum starts the knock-down on the first
        // grounded report after t=10.5.
        if (fallDownStartTime.isSome && knockDownAnimStartTime.isNone &&
          fallDownStartTime.get + backing.swayAfterHitMinimalDuration < Time.time
        ) {
          knockDownAnimStartTime = Time.time.some();
        }
        else if (
          knockDownAnimStartTime.isSome &&
            knockDownAnimStartTime.get + totalKnockDownAnimDur < Time.time
        ) {
          knockDownAnimStartTime = fallDownStartTime = F.none<float>();
        }

        if (fallDownStartTime.isSome) {
          if (knockDownAnimStartTime.isSome) {
            // KnockedDown lasts fallDownAnimDur plus the wait (1.5 s by default); StandingUp fills
            // the remaining 0.6 s.
            return
              knockDownAnimStartTime.get + fallDownAnimDur + backing.waitToStandUpDur > Time.time
                ? SkateboardAnimState.KnockedDown
                : SkateboardAnimState.StandingUp;
          }
          else return SkateboardAnimState.AfterHitSway;
        }
        else if (isRailing.value) {
          return SkateboardAnimState.Railing;
        }

        // A kick is held until Spine track 0 finishes, so it is not cut off by a ground report.
        if (_animState.value == SkateboardAnimState.Kicking &&
          !isAnimationProgressDone(backing.skeletonAnimation.state)
        ) return SkateboardAnimState.Kicking;

        if (goPressed.value) {
          // Kicks repeat while go is held, spaced by the velocity-scaled delay; between kicks the
          // rider rides or idles.
          if (nextKickTime < Time.time) {
            nextKickTime = Time.time +
              MathUtils.remap(velocity.value, backing.velocityKickRange.from, backing.velocityKickRange.to,
                backing.kickDelayRange.from, backing.kickDelayRange.to);
            return SkateboardAnimState.Kicking;
          }
        }
        // A horizontal speed up to 0.5 in either direction counts as standing still.
        return Mathf.Abs(car.body.velocity.x) <= 0.5f
          ? SkateboardAnimState.Idle
          : SkateboardAnimState.Riding;
      }

      private static bool isAnimationProgressDone(AnimationState state) {
        // No animation on track 0 is treated as finished.
        var track = state.GetCurrent(0);
        return track == null ? true : track.IsComplete;
      }
    }
  }
}

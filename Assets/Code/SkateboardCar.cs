/*
 * A car that reports rail riding and its speed, and drives skateboard sounds. Wheel contacts with
 * colliders tagged railTag set a flag. Each physics update copies that flag into isRailing and
 * then clears it, so isRailing holds only after a contact since the previous update. soundControl
 * plays the sounds for a new animation state and decides whether the looped rolling sound runs.
 * pauseSounds and the sound setting can silence it.
 */
using System;
using Assets.Code.Cars;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code {
  public class SkateboardCar : Car {
    [Serializable]
    struct StateSound {
      public SkateboardAnimState state;
      [NotNull] public SoundInfo sound;
    }

    [SerializeField] string railTag = "Rail";
    [SerializeField, NotNull] AudioSource rollingSound;
    /// <summary>
    /// Entries may share a state; every matching entry plays.
    /// </summary>
    [SerializeField, NotNull] StateSound[] stateSounds = new StateSound[0];

    readonly IRxRef<bool> _isRailing = RxRef.a(false);
    public IRxVal<bool> isRailing => _isRailing;
    readonly IRxRef<float> _carVelocity = RxRef.a(0f);
    public IRxVal<float> carVelocity => _carVelocity;
    /// <summary>
    /// Head hits are dropped while invulnerable is set.
    /// </summary>
    public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> obstacleHit => headHit.filter(_ => !invulnerable);

    bool invulnerable, knockedDown, onRail, rolling, soundsPaused;

    public void setInvulnerabilityState(bool invulnerable) => this.invulnerable = invulnerable;
    public void setKnockedDownState(bool knockedDown) => this.knockedDown = knockedDown;

    public override void init(
      bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth,
      Option<Tpl<CarBinding, CarSprites, AudioMixerGroup>> carSpritesOpt, Models.LevelNumber levelNumber
    ) {
      foreach (var wheel in new[] { leftWheel, rightWheel })
        wheel.gameObject.EnsureComponent<Collision2DObs>().collisionEnterStay.subscribe(c => {
          // Enter and stay both count, so a wheel resting on a rail re-marks it on every physics
          // contact.
          if (c.collider.CompareTag(railTag)) onRail = true;
        });
      base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
    }

    public override void updatePhysicsInner(DriveMode driveMode, float tilt, bool wheelsInAir) {
      // While knocked down, the driver's input is replaced by DriveMode.Nothing.
      base.updatePhysicsInner(knockedDown ? DriveMode.Nothing : driveMode, tilt, wheelsInAir);
      _isRailing.value = onRail;
      onRail = false;
      _carVelocity.value = body.velocity.magnitude;
    }

    public void soundControl(SkateboardAnimState previous, SkateboardAnimState current) {
      if (Settings.soundsEnabled.value)
        foreach (var s in stateSounds)
          if (s.state == current) s.sound.play();
      // Rolling covers Riding, Kicking and Railing; any other state stops the loop.
      rolling = current == SkateboardAnimState.Riding || current == SkateboardAnimState.Kicking
        || current == SkateboardAnimState.Railing;
      updateRollingSound();
    }

    public void pauseSounds(bool paused) {
      soundsPaused = paused;
      updateRollingSound();
    }

    void updateRollingSound() {
      // Any of the three conditions stops the loop; Play runs only when it is not already playing,
      // so a running loop is not restarted.
      if (!rolling || soundsPaused || !Settings.soundsEnabled.value) rollingSound.Stop();
      else if (!rollingSound.isPlaying) rollingSound.Play();
    }
  }
}

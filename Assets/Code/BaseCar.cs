/*
 * Shared physics and presentation state for a driven car. Each physics step, updatePhysics
 * receives a drive mode and a tilt, adjusts an optional ramping speed cap, hands off to the
 * subclass's updatePhysicsInner, then signals onFixedUpdate for the real player. init must run
 * before physics or the trigger streams are used: it sets health, instantiates sprites, places the
 * rigidbody's centre of mass and replaces the trigger observables. BaseCarWithWheels subscribes to
 * wheel and body collision streams; their handlers zero frame counters that its sealed
 * updatePhysicsInner reads and then advances, to detect airborne state, flips and wheelies.
 * LateUpdate forwards the last drive mode and the wheel-collision counter to the sprites.
 */
using System;
using System.Linq;
using AdvancedInspector;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using TypeSafe;
using Smooth.Pools;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using Assets.Code.Cars;
using UnityEngine.Audio;
using Assets.Code.Models;
using Assets.Code.Utils;

namespace Assets.Code {
    [AdvancedInspector(true)]
    public abstract partial class BaseCar : MonoBehaviour, IMB_LateUpdate {
        public UnityOptionFloat spritesScale = new UnityOptionFloat();
        public UnityOptionVector2 spritesOffset = new UnityOptionVector2();

        /// <summary>
        /// Subclasses multiply tilt by tiltStrength as torque, and stop adding torque once angular
        /// velocity in that direction reaches maxTiltSpeed.
        /// </summary>
        [SerializeField] protected float tiltStrength = 250;
        [SerializeField] protected float maxTiltSpeed = 150;

        public const float baseMaxSpeed = 30;

        private const string MAX_SPEED = "Max Speed";

        [AdvancedInspector.Group(MAX_SPEED)]
        public float maxSpeed = 20;

        /// <summary>
        /// Floor of the ramping cap when incrementalMaxSpeed is on; the cap never drops below this.
        /// </summary>
        [AdvancedInspector.Group(MAX_SPEED), Inspect("useIncrementalMaxSpeed"), SerializeField] 
        private float startingMaxSpeed = 10;
        [AdvancedInspector.Group(MAX_SPEED), Inspect("useIncrementalMaxSpeed"), SerializeField] 
        private float maxSpeedIncreasePerSecond = 5;

        /// <summary>
        /// Placeholder until init swaps in the trigger stream, so subscriptions made before init
        /// are attached to this unused subject.
        /// </summary>
        private com.beltelor.LORVARELLib.Reactive.IObservable<Collider2D> _finishTrigger = new Subject<Collider2D>();
        public com.beltelor.LORVARELLib.Reactive.IObservable<Collider2D> finishTrigger => _finishTrigger;

        private com.beltelor.LORVARELLib.Reactive.IObservable<Collider2D> _carTrigger = new Subject<Collider2D>();
        public com.beltelor.LORVARELLib.Reactive.IObservable<Collider2D> carTrigger => _carTrigger;

        /// <summary>
        /// Fed by the body's collision-enter stream in init; protected so subclasses can push as
        /// well.
        /// </summary>
        protected readonly Subject<Collision2D> _collisions = new Subject<Collision2D>();
        public com.beltelor.LORVARELLib.Reactive.IObservable<Collision2D> collisions => _collisions;

        /// <summary>
        /// Pushed at the end of updatePhysics, and only when realPlayer is set.
        /// </summary>
        private readonly Subject<Unit> _onFixedUpdate = new Subject<Unit>();
        public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> onFixedUpdate => _onFixedUpdate;

        public bool startedDriving { get; private set; }
        [UnityEngine.Serialization.FormerlySerializedAs("body"), NotNull, SerializeField] 
        private Rigidbody2D _body;
        public Rigidbody2D body => _body;

        [SerializeField, NotNull]
        private Transform centerOfMass;

        public enum DriveMode : byte {
            AccelerateForward, 
            AccelerateBackward,
            Nothing
        }

        public enum WheelieState : byte {
            NONE, 
            FRONT, 
            BACK 
        }

        /// <summary>
        /// Exclusive or: pressing both or neither yields Nothing, e.g. (true, true) gives Nothing
        /// and (false, true) gives AccelerateBackward.
        /// </summary>
        public static DriveMode driveMode(bool forwards, bool backwards) =>
            forwards ^ backwards
                ? forwards ? DriveMode.AccelerateForward : DriveMode.AccelerateBackward
                : DriveMode.Nothing;
        public DriveMode driveModeForSounds { get; protected set; } = DriveMode.Nothing;

        [SerializeField, AdvancedInspector.Group(MAX_SPEED)]
        private bool incrementalMaxSpeed;
        private bool useIncrementalMaxSpeed => incrementalMaxSpeed;

        /// <summary>
        /// Example: maxSpeed 20 with an active 1.5 boost gives 30; with incrementalMaxSpeed the
        /// ramped value is scaled instead.
        /// </summary>
        public float calculatedMaxSpeed {
            get {
                var speed = incrementalMaxSpeed ? modifiedMaxSpeed : maxSpeed;
                return speed * calculatedBoost;
            }
        }

        private float boostSpeedMultiplier = 1;
        /// <summary>
        /// Starts at float.MinValue so calculatedBoost is 1 until speedBoost is called.
        /// </summary>
        private float boostEndTime = float.MinValue;

        public float calculatedBoost => boostEndTime > Time.time ? boostSpeedMultiplier : 1;

        public CarSprites carSprites { get; private set; }

        protected bool flippedOver;

        protected bool _wheelPositionsLocked;
        public bool wheelPositionsLocked => _wheelPositionsLocked;

        private Material originalMaterial;
        [System.NonSerialized] 
        public bool materialChanged;
        protected bool realPlayer;

        public bool lost { get; set; }

        [AdvancedInspector.Inspect, UsedImplicitly, ReadOnly, AdvancedInspector.Group(MAX_SPEED)]
        private float currentVelocity => body.velocity.magnitude;

        protected BaseCar.DriveMode lastDriveMode = DriveMode.Nothing;

        [AdvancedInspector.Inspect, ReadOnly, AdvancedInspector.Group(MAX_SPEED)]
        private float modifiedMaxSpeed;

        /// <summary>
        /// Physics steps since the last wheel contact; BaseCarWithWheels zeroes it in wheel
        /// handlers and increments it each real-player step, so elsewhere it stays at its last
        /// value.
        /// </summary>
        protected int lastWheelCollision = 0;

        public void updatePhysics(DriveMode driveMode, float tilt = 0f) {
            driveModeForSounds = driveMode;
            // startedDriving is only ever set to true here, either on first input or immediately
            // when breakAtStart is off.
            if (driveMode != DriveMode.Nothing || !breakAtStart) {
                startedDriving = true;
            }
            
            if (incrementalMaxSpeed) {
                // Worked example, startingMaxSpeed 10, maxSpeed 20, rate 5, fixedDeltaTime 0.02:
                // cap 12 at velocity 11.5 stays 12, then since 12.5 >= 12 and input is held it
                // becomes 12.1; if velocity drops to 5 the cap falls to max(6, 10) = 10.
                modifiedMaxSpeed = Mathf.Max(modifiedMaxSpeed, startingMaxSpeed);
                var velocity = body.velocity.magnitude;
                modifiedMaxSpeed = Mathf.Min(modifiedMaxSpeed, Mathf.Max(velocity + 1, startingMaxSpeed));
                // The cap grows only while accelerating and within 1 unit of it, never beyond
                // maxSpeed.
                if (driveMode != DriveMode.Nothing && velocity + 1 >= modifiedMaxSpeed)
                    modifiedMaxSpeed = Mathf.Min(
                        modifiedMaxSpeed + Time.fixedDeltaTime * maxSpeedIncreasePerSecond,
                        maxSpeed
                    );
            }
            // Runs after the cap update so subclasses read the current calculatedMaxSpeed, and
            // before lastDriveMode is overwritten, so it still holds the previous step's mode
            // there.
            updatePhysicsInner(driveMode, tilt);

            if (realPlayer)
                _onFixedUpdate.push(Unit.instance);
            
            lastDriveMode = driveMode;
        }

        protected virtual void updatePhysicsInner(DriveMode driveMode, float tilt) { }

        [SerializeField]
        private bool breakAtStart;

        /// <summary>
        /// Sprites are optional; without them nothing is drawn or updated here.
        /// </summary>
        public void LateUpdate() {
            if (carSprites) {
                carSprites.lateUpdate(wheelPositionsLocked, lastDriveMode, lastWheelCollision);
            }
        }

        public Option<IRxRef<uint>> healthOpt { get; private set; }
        public Option<uint> maxHealthOpt { get; private set; }

        public virtual void init(
            bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth,
            Option<Tpl<CarBinding, CarSprites, AudioMixerGroup>> carSpritesOpt, LevelNumber levelNumber
        ) {
            this.realPlayer = realPlayer;
            // Both options are empty when no starting health is given; otherwise current health
            // becomes a reactive reference.
            healthOpt = startingHealth.map(hp => RxRef.a(hp.hp));
            maxHealthOpt = startingHealth.flatMap(hp => hp.maxHP);
            // foreach over an Option runs at most once, so sprites are created only when the
            // option is filled.
            foreach (var t in carSpritesOpt) carSprites = createSprites(t._1, t._2, t._3);
            // Rigidbody2D.centerOfMass is in local space, so the marker's world position is
            // converted into the body's local coordinates.
            body.centerOfMass = body.transform.InverseTransformPoint(centerOfMass.position);

            // Replaces the placeholder streams; the finish stream is the car trigger filtered to
            // colliders tagged Finish.
            _carTrigger = body.gameObject.EnsureComponent<TriggerEnter2D>().triggerEnter;
            _finishTrigger = _carTrigger.filter(c => c.CompareTag("Finish"));
            body.gameObject.EnsureComponent<Collision2DObs>().collisionEnter.subscribe(_collisions);
        }

        protected virtual CarSprites createSprites(CarBinding carBinding, CarSprites carSpritesPrefab, AudioMixerGroup carAudioGroup) {
            var carSpritesObj = Instantiate(carSpritesPrefab);
            carSpritesObj.init(this, carAudioGroup);
            return carSpritesObj;
        }

        public virtual bool disableCarAudio => false;

        public void setMaterial(Material mat) {
            materialChanged = true;
            setMaterialInner(mat);
        }

        /// <summary>
        /// Requires carSprites; the first material seen is kept as the original, and every renderer
        /// gets that single material back on restore.
        /// </summary>
        private void setMaterialInner(Material mat) {
            var sprites = carSprites.GetComponentsInChildren<SpriteRenderer>();
            foreach (var spriteRenderer in sprites) {
                if (!originalMaterial) { originalMaterial = spriteRenderer.sharedMaterial; }
                spriteRenderer.sharedMaterial = mat;
            }
        }

        /// <summary>
        /// Does nothing when setMaterial was never called, since no original was captured.
        /// </summary>
        public void restoreMaterial() {
            if (originalMaterial) {
                materialChanged = false;
                setMaterialInner(originalMaterial);
            }
        }

        /// <summary>
        /// Ratio of current speed to the boosted cap, clamped to 0..1.
        /// </summary>
        public float getCurrentSpeedRatio() {
            return Mathf.Clamp01(body.velocity.magnitude/calculatedMaxSpeed);
        }

        /// <summary>
        /// A new boost replaces any running one rather than stacking: multiplier and end time are
        /// overwritten.
        /// </summary>
        public void speedBoost(float speedMultiplier, float boostDuration) {
            boostSpeedMultiplier = speedMultiplier;
            boostEndTime = Time.time + boostDuration;
        }

        /// <summary>
        /// A pooled list avoids allocating; GetComponentsInChildren includes this object, so its
        /// own rigidbodies are changed too.
        /// </summary>
        public void setGravityScale(float gravity) {
            var bodies = ListPool<Rigidbody2D>.Instance.Borrow();
            GetComponentsInChildren(bodies);
            foreach (var rb in bodies) rb.gravityScale = gravity;
            ListPool<Rigidbody2D>.Instance.Release(bodies);
        }
    }

    /// <summary>
    /// Adds two wheel bodies and uses collision timing to expose airborne state, flip counts,
    /// wheelie state and the sprite last touched by a wheel.
    /// </summary>
    [AdvancedInspector(true)]
    public abstract class BaseCarWithWheels : BaseCar {
        public UnityEngine.Rigidbody2D leftWheel => _leftWheel;
        [UnityEngine.Serialization.FormerlySerializedAs("leftWheel"), NotNull, SerializeField] private UnityEngine.Rigidbody2D _leftWheel;
        public UnityEngine.Rigidbody2D rightWheel => _rightWheel;
        [UnityEngine.Serialization.FormerlySerializedAs("rightWheel"), NotNull, SerializeField] private UnityEngine.Rigidbody2D _rightWheel;

        private const string MOTORCYCLE = "Motorcycle";
        [AdvancedInspector.Group(MOTORCYCLE), SerializeField] private bool isMotorcycle;
        /// <summary>
        /// When isMotorcycle is set, this body instead of the main body is watched for head hits.
        /// </summary>
        [AdvancedInspector.Group(MOTORCYCLE), AdvancedInspector.Inspect("isMotorcycleOn"), SerializeField] private UnityEngine.Rigidbody2D bikerHead;
        
        [AdvancedInspector.Group(MOTORCYCLE)]
        protected bool isMotorcycleOn => isMotorcycle;
        
        [SerializeField]
        private float wheelieStart;

        private readonly Subject<Unit> _headHit = new Subject<Unit>();
        public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> headHit => _headHit;

        private void onWheelCollision(Collision2D c) => lastWheelCollision = 0;

        public override void init(
            bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth,
            Option<Tpl<CarBinding, CarSprites, AudioMixerGroup>> carSpritesOpt, LevelNumber levelNumber
        ) {
            // Each wheel's stream resets the shared counter and also its own per-side counter.
            var left = leftWheel.gameObject.EnsureComponent<Collision2DObs>().collisionEnterStay;
            var right = rightWheel.gameObject.EnsureComponent<Collision2DObs>().collisionEnterStay;
            left.subscribe(onWheelCollision);
            right.subscribe(onWheelCollision);
            left.subscribe(onLeftWheelCollision);
            right.subscribe(onRightWheelCollision);
            (isMotorcycle ? bikerHead : body).gameObject.EnsureComponent<Collision2DObs>().collisionEnterStay.subscribe(onBodyCollision);
            // Subscriptions are made before base.init, which then sets realPlayer and the other
            // shared state.
            base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
        }

        private readonly RxRef<int> _backflips = new RxRef<int>(0);
        public IRxVal<int> backflips => _backflips;
        private readonly RxRef<int> _frontflips = new RxRef<int>(0);
        public IRxVal<int> frontflips => _frontflips;
        /// <summary>
        /// Each push carries true for a backflip or false for a frontflip, with a count of 1.
        /// </summary>
        private readonly Subject<Tpl<bool, int>> _flipPerformed = new Subject<Tpl<bool, int>>();
        public com.beltelor.LORVARELLib.Reactive.IObservable<Tpl<bool, int>> flipPerformed => _flipPerformed;
        private readonly RxRef<WheelieState> _wheelieState = new RxRef<WheelieState>(WheelieState.NONE);
        public IRxVal<WheelieState> wheelieState => _wheelieState;
        public bool wheelsInAir { get; private set; }

        WheelieState previousWheelie = WheelieState.NONE;
        int previousQuadrant = -1;
        bool backflipStarted, frontflipStarted;
        /// <summary>
        /// Sealed so subclasses override the three-argument overload, which receives wheelsInAir
        /// computed here.
        /// </summary>
        protected sealed override void updatePhysicsInner(DriveMode driveMode, float tilt) {
            // Airborne after three or more steps without wheel contact.
            wheelsInAir = lastWheelCollision >= 3;
            updatePhysicsInner(driveMode, tilt, wheelsInAir);

            var rotation = body.transform.eulerAngles.z;
            // eulerAngles.z lies in 0..360; cars count as flipped between 90 and 270 degrees,
            // motorcycles between 100 and 240.
            if (!isMotorcycle) flippedOver = !(rotation < 90f) && !(rotation > 270f);
            else flippedOver = !(rotation < 100f) && !(rotation > 240f);

            if (realPlayer) {
                // wheelTouch
                _wheelTouch.value = wheelTouchSprite;
                wheelTouchSprite = F.none<Sprite>();
                // Flips
                var headHit = framesSinceHeadCollision >= 2;
                var inAir = wheelsInAir && headHit;
                var quadrant = 0;
                // top right
                if (rotation < 45f) quadrant = 0;
                // bottom right
                else if (rotation < 135f) quadrant = 1;
                // bottom left
                else if (rotation < 225f) quadrant = 2;
                // top left
                else if (rotation < 315f) quadrant = 3;
                var onGround = inAir && (quadrant != 2 || wheelsInAir);
                if (onGround) {
                    framesOnGround = 0;
                }
                else {
                    framesOnGround++;
                    // A head collision within the last two steps adds 3 extra, so the reset
                    // threshold below is reached sooner.
                    if (framesSinceHeadCollision <= 2) framesOnGround += 3;
                }
                // Backflip trace: passing quadrant 1 sets backflipStarted, then moving from
                // quadrant 3 into 0 counts it; a frontflip passes 3 first and enters 0 from 1.
                // Reaching 0 clears both flags.
                if (onGround) {
                    if (quadrant == 1) backflipStarted = true;
                    if (quadrant == 3) frontflipStarted = true;
                    if (quadrant == 0) {
                        if (previousQuadrant == 3 && backflipStarted) {
                            _backflips.value++;
                            _flipPerformed.push(F.t(true, 1));
                        }
                        if (previousQuadrant == 1 && frontflipStarted) {
                            _frontflips.value++;
                            _flipPerformed.push(F.t(false, 1));
                        }
                        backflipStarted = false;
                        frontflipStarted = false;
                    }
                }
                else {
                    // After more than 20 counted steps, partial rotation tracking is discarded.
                    if (framesOnGround > 20) {
                        previousQuadrant = -1;
                        backflipStarted = false;
                        frontflipStarted = false;
                    }
                }
                // Wheelie
                var wheelieBack = framesSinceWheelLeftCollision <= 3;
                var wheelieFront = framesSinceWheelRightCollision <= 3;
                var wheelState = WheelieState.NONE;
                // A wheelie needs exactly one wheel touched within three steps and no head hit in
                // the last step.
                if (wheelieBack != wheelieFront && framesSinceHeadCollision > 1) {
                    if (wheelieBack) wheelState = WheelieState.BACK;
                    else if (wheelieFront) wheelState = WheelieState.FRONT;
                    if (previousWheelie == WheelieState.NONE) {
                        // Timing starts only on the transition from no wheelie.
                        wheelieStart = Time.time;
                    }
                }
                previousInAir = inAir;
                previousQuadrant = quadrant;
                previousWheelie = wheelState;

                // Only wheelies held longer than 1.5 seconds are published.
                if (wheelState != WheelieState.NONE && Time.time - wheelieStart > 1.5f) {
                    _wheelieState.value = wheelState;
                }
                else {
                    _wheelieState.value = WheelieState.NONE;
                }
                // Counters advance at the end so a collision reported after this step reads as 0
                // next step; non-real players never advance them.
                framesSinceWheelLeftCollision++;
                framesSinceWheelRightCollision++;
                framesSinceHeadCollision++;
                lastWheelCollision++;
            }
        }

        public virtual void updatePhysicsInner(DriveMode driveMode, float tilt, bool wheelsInAir) { }

        bool previousInAir;

        int framesOnGround = 0;

        /// <summary>
        /// Stores the sprite of whatever a wheel touched, if it has one, for the next step to
        /// publish.
        /// </summary>
        private void onWheelTouch(Collision2D col) {
            if (!col.gameObject) return;
            var sr = col.gameObject.GetComponent<SpriteRenderer>();
            if (!sr) return;
            if (!sr.sprite) return;
            wheelTouchSprite = sr.sprite.some();
        }

        int framesSinceWheelLeftCollision;
        int framesSinceWheelRightCollision;
        int framesSinceHeadCollision;

        private Option<Sprite> wheelTouchSprite = F.none<Sprite>();
        private readonly IRxRef<Option<Sprite>> _wheelTouch = RxRef.a(F.none<Sprite>());

        public IRxVal<Option<Sprite>> wheelTouch => _wheelTouch;

        /// <summary>
        /// Contacts with the Body, Wheel or Biker_Cage layers are ignored; anything else counts as
        /// a head hit.
        /// </summary>
        private void onBodyCollision(Collision2D c) {
            if (!c.gameObject) return;
            var layer = c.gameObject.layer;
            if (layer == (int) SRLayers.Body || layer == (int) SRLayers.Wheel || layer == (int) SRLayers.Biker_Cage) return;
            framesSinceHeadCollision = 0;
            _headHit.push(F.unit);
        }

        private void onLeftWheelCollision(Collision2D c) {
            onWheelTouch(c);
            framesSinceWheelLeftCollision = 0;
        }

        private void onRightWheelCollision(Collision2D c) {
            onWheelTouch(c);
            framesSinceWheelRightCollision = 0;
        }

        /// <summary>
        /// Read by LateUpdate and passed to the sprites.
        /// </summary>
        public void lockWheelPositions(bool locked) {
            _wheelPositionsLocked = locked;
        }
    }
}

/*
 * Runs one driving level. The PlayScreen behaviour passes Unity's FixedUpdate and Update to
 * whichever LevelInit is current, and publishes the current level and its car as reactive statics.
 * Init wraps the behaviour as the play screen. Each LevelInit builds a level run: it places the
 * level (joining block scenes end to end when block data is given), spawns the car, picks the
 * matching play UI, and wires coin, star and sound handlers before registering itself as the
 * instance. Every physics step feeds UI input into the car and updates time, distance and shake;
 * every frame moves the camera and checks the death line. Ending pushes LevelCompletedData to
 * finished, and disposing the tracker undoes the wiring.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Advanced;
using Assets.Code.Cars;
using Assets.Code.Endless;
using Assets.Code.GamePlugins;
using Code.LevelBlocks;
using Assets.Code.Models;
using static Assets.Code.Models.WorldModel;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using Assets.MiniScripts.CodeEvents;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens {
  /// <summary>
  /// Scene behaviour whose events carry the per-level logic; it holds no level state of its own
  /// apart from the inspector-set audio, text and shake settings.
  /// </summary>
  public class PlayScreen : ScreenBehaviour, IMB_FixedUpdate, IMB_Update
  {
    public Camera camera;
    [SerializeField] Audio coinAudio;
    [SerializeField] AudioSource carDriveAudio;
    [SerializeField] Text distanceText;

    /// <summary>
    /// _instance is the only writable store; rxInstance and instance are read-only views of it, and
    /// rxCarInstance is mapped from it, so the car follows each level change.
    /// </summary>
    static IRxRef<Option<Init.LevelInit>> _instance { get; }
    public static IRxVal<Option<Init.LevelInit>> rxInstance => _instance;
    public static Option<Init.LevelInit> instance => rxInstance.value;
    public static IRxVal<Option<BaseCar>> rxCarInstance { get; }
    public static Option<BaseCar> carInstance => rxCarInstance.value;

    static event Act<Init.LevelInit> _onPlayScreenInitialized;

    /// <summary>
    /// _instance must be created before the map call, because rxInstance reads _instance.
    /// </summary>
    static PlayScreen() {
      _instance = RxRef.a(F.none<Init.LevelInit>());
      rxCarInstance = rxInstance.map(psOpt => psOpt.map(ps => ps.car));
    }

    /// <summary>
    /// If a level is already running, the callback runs at once and is not stored. Otherwise it
    /// waits in the event until the next LevelInit constructor finishes, which invokes all waiting
    /// callbacks and then clears them.
    /// </summary>
    public static void onPlayScreenInitialized(Act<Init.LevelInit> callback) {
      foreach (var ps in instance) {
        callback(ps);
        return;
      }
      _onPlayScreenInitialized += callback;
    }

    /// <summary>
    /// A LevelInit adds its handler when it is constructed and removes it when its tracker is
    /// disposed, so only live levels receive ticks.
    /// </summary>
    event Action onFixedUpdate;
    public void FixedUpdate() {
      onFixedUpdate?.Invoke();
    }

    event Action onUpdate;
    public void Update() {
      onUpdate?.Invoke();
    }

    /// <summary>
    /// Magnitude is the radius of the random offset added to the camera in each shaking frame;
    /// threshold is the change in car velocity within one physics step that starts a shake.
    /// </summary>
    [SerializeField] float cameraShakeMagnitude = 0.2f;
    [SerializeField] float cameraShakeThreshold = 10f;

    /// <summary>
    /// A level starts as PLAYING; lose moves it to LOST, finish moves it to FINISHED, and
    /// finishWithoutDelay sets WON.
    /// </summary>
    public enum PlayState : byte
    {
      PLAYING, FINISHED, LOST, WON
    }

    /// <summary>
    /// Selects which counter getCollectable returns.
    /// </summary>
    public enum Collectible : byte
    {
      HEALTH, AMMO
    }
    
    /// <summary>
    /// Input for one physics step, read from playUIInit.carInput; tilt is clamped to [-1, 1] before
    /// it reaches the car.
    /// </summary>
    public struct CarInput {
      public readonly BaseCar.DriveMode driveMode;
      public readonly float tilt;

      public CarInput(BaseCar.DriveMode driveMode, float tilt) {
        this.driveMode = driveMode;
        this.tilt = tilt;
      }
    }
    
    /// <summary>
    /// The screen for the play scene. It has no background, is not recorded in history and disables
    /// the back button; LevelInit screens are forwarded from it.
    /// </summary>
    public class Init : DefaultScreen {
      public override bool useBackground => false;
      public override bool recordInHistory => false;
      public override bool backButtonEnabled(GameFlavor flavor) => false;
      public override GameObject gameObject => backing.gameObject;
      readonly PlayScreen backing;
      readonly PausePanelBinding pausePanelPrefab;
      public Camera camera => backing.camera;

      public Init(PlayScreen backing, PausePanelBinding pausePanelPrefab) : base(ScreensEnum.Play, null) {
        this.backing = backing;
        this.pausePanelPrefab = pausePanelPrefab;
        // Orthographic sorting orders transparent sprites along the camera's view axis instead of
        // by distance from the camera position.
        camera.transparencySortMode = TransparencySortMode.Orthographic;
      }

      /// <summary>
      /// State and wiring for a single run of a level. All subscriptions and teardown go through
      /// tracker, so Dispose ends the run.
      /// </summary>
      public class LevelInit : ForwardedScreen<Init>, IEphemeralScreen {
        /// <summary>
        /// Owns the level references, subscriptions, screen dirt and the teardown subscription
        /// registered at the end of the constructor.
        /// </summary>
        protected readonly DisposableTracker tracker = new DisposableTracker();
        public readonly BaseCar car;
        public override string nameSuffix { get; }
        public Observable<LevelCompletedData> finished => _finished;
        public IRxVal<PlayState> playState => _playState;
        public IRxVal<PlayUI.PlayUI.PauseState> pauseState => playUIInit.pauseState;
        public IRxVal<int> achievementStars => _achievementStars;
        public Camera camera => backing.camera;

        /// <summary>
        /// Frame count and real time at construction; levelEnded uses them to compute average
        /// frames per second independent of time scale.
        /// </summary>
        readonly int startFrame;
        readonly float realStartTime;
        UnityRef<Level> level;
        UnityRef<WorldBindingLevelPart> worldLp;

        readonly CameraChaseController chaseController = new CameraChaseController();
        readonly Subject<LevelCompletedData> _finished = new Subject<LevelCompletedData>();
        readonly RxRef<PlayState> _playState = new RxRef<PlayState>(PlayState.PLAYING);
        /// <summary>
        /// Shared with the play UI. onFixedUpdate uses go and tilt to gate car input; actions is
        /// passed on to the UI.
        /// </summary>
        readonly IRxRef<bool>
          _goEnabled = RxRef.a(true),
          _tiltEnabled = RxRef.a(true),
          _actionsEnabled = RxRef.a(true);
        readonly IRxRef<int> _achievementStars = RxRef.a(0);
        /// <summary>
        /// Set only by the RC play UI's finish event; levelEnded reports it and then resets it to
        /// none.
        /// </summary>
        Option<FinishPlace> finishedPlace = F.none<FinishPlace>();
        public readonly PlayUI.PlayUI.Init playUIInit;

        /// <summary>
        /// The level's own delay when useFinishDelay is set, otherwise 0.5 seconds between finish
        /// and the win being reported.
        /// </summary>
        readonly float finishDelaySeconds;
        Option<Tweener> currentRotationAnim = Option<Tweener>.None;
        readonly Option<BaseCarWithWheels> baseCarWithWheels = Option<BaseCarWithWheels>.None;
        /// <summary>
        /// Both start at 0 and are handed out by getCollectable; ammo is also given to the ammo and
        /// skateboard UIs.
        /// </summary>
        readonly IRxRef<uint>
          health = RxRef.a(0u),
          ammo = RxRef.a(0u);

        /// <summary>
        /// Hit sounds keyed by sprite instance id; activeCollisionSounds counts, per sound instance
        /// id, the plays still inside their delay window.
        /// </summary>
        readonly Dictionary<int, SoundInfo> collisionSounds;
        readonly Dictionary<int, int> activeCollisionSounds = new Dictionary<int, int>();

        readonly WorldBinding world;
        readonly com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream;
        int coins;
        /// <summary>
        /// A time-scale factor of 0, inactive until pause turns it on, which freezes game time
        /// while paused.
        /// </summary>
        readonly TimeScaleMultiplier stopTime = TimeScaleMultiplier.a(0, active: false);
        /// <summary>
        /// Countdown lowered every physics step; a velocity shake can start only while it is
        /// negative. gotForce sets it to 5, which blocks shakes for the next six steps (values 5
        /// through 0).
        /// </summary>
        int pauseShake = 0;
        float shakeSeconds = 0f;
        /// <summary>
        /// levelPlayTime is currentTime minus this. For an AdvancedCar it is moved forward each
        /// step until the car starts driving, so time counts from the first drive.
        /// </summary>
        float startedDrivingTime;
        float currentTime;
        /// <summary>
        /// Sum of the car body's movement in each physics step; shown in the editor and reset to 0
        /// in levelEnded.
        /// </summary>
        float distance;
        Vector2 prevVelocity;
        Vector3 carLastPos;
        Vector3 currentCameraPos;
        Vector3 currentCameraOffset;
        Vector3 cameraOffsetVelocity;
        bool autoMovementOn;
        bool paused;
        /// <summary>
        /// Runtime camera overrides; when set, each replaces the matching world value in onUpdate.
        /// </summary>
        public Option<float> customCameraZoom, customCameraZoomSpeed, customCameraMoveSpeed;
        public float customShakeSeconds, customShakeMagnitude;
        public CameraOffsetData customCameraOffset;
        public bool moveCamera = true;
        /// <summary>
        /// The camera is kept at least 4 units above bottomLineY, and the run is lost once the car
        /// drops more than 20 units below it.
        /// </summary>
        const float
          MIN_CAMERA_Y = 4,
          DEATH_Y = -20;

        public void Dispose() => tracker.Dispose();

        public LevelInit(
          Init backing, BaseCar carPrefab, Option<Tpl<CarBinding, CarSprites>> carSprites,
          WorldBinding world, string label, LevelId levelId, IRxVal<bool> moveGUIUp,
          com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, Option<BlockLevelData> levelLoadData
        ) : base(backing) {
          nameSuffix = label;
          this.world = world;
          this.eventStream = eventStream;
          // The distance readout is visible only in the editor.
          backing.backing.distanceText.gameObject.SetActive(Application.isEditor);
          customCameraZoom = customCameraZoomSpeed = customCameraMoveSpeed = F.none<float>();
          currentCameraPos = currentCameraOffset = cameraOffsetVelocity = Vector3.zero;
          customCameraOffset = new CameraOffsetData(Vector3.zero, 0);
          backing.backing.camera.farClipPlane = world.cameraFarClip;
          // The level root must be a top-level object named Level carrying a Level component.
          var levelGo = GameObject.Find("/Level");
          {
            level = UnityRef.a(levelGo.GetComponent<Level>());
            tracker.track(level);
            worldLp = UnityRef.a(level.reference.worldBindingLp);
            tracker.track(worldLp);
            WaterSplash.initWorld(worldLp.reference.splashParticles);
            // The delay is stored here because finish reads it later to schedule the win.
            finishDelaySeconds = level.reference.useFinishDelay ? level.reference.finishDelaySeconds : 0.5f;

            // Without block data, the start marker under the Level root is used. With block data,
            // the listed block scenes are joined into one track and the first block's spawn point
            // is returned.
            var levelStart = levelLoadData.fold(() => GameObject.Find("/Level/Start Position").transform, ld => {
              Transform spawnPos = null;
              var lastVec = Vector3.zero;
              var loadedScenes = new HashSet<string>();
              var levelParts = new List<LevelBlockBinding>();
              var currentDrivingIdx = 0;

              // Each entry's scene is found by path and should have exactly one root object. A
              // wrong root count throws in the editor and is only logged in builds, where the
              // first LevelBlockBinding among the roots is still used.
              foreach (var lp in ld.levelData) {
                  var sceneName = lp.scenePath;
                  var scene = SceneManager.GetSceneByPath(sceneName);
                  var go = scene.GetRootGameObjects();
                  if (go.Length != 1) {
                    var ex = new Exception($"Scene has more than one object [{sceneName}]");
                    if (Application.isEditor) throw ex;
                    else Log.error(ex);
                  }
                  var lvlPartOpt = go.collectFirst(o => F.opt(o.GetComponent<LevelBlockBinding>()));
                  if (!lvlPartOpt.isSome) {
                    var ex = new Exception($"Scene has no {nameof(LevelBlockBinding)} [{sceneName}]");
                    if (Application.isEditor) throw ex;
                    else Log.error(ex);
                    continue;
                  }

                  var lvl = lvlPartOpt.get;
                  // A scene path seen earlier is cloned, so one block scene can appear several
                  // times in a track.
                  if (loadedScenes.Contains(sceneName)) {
                    lvl = lvl.clone();
                  }
                  else {
                    loadedScenes.Add(sceneName);
                  }
                  levelParts.Add(lvl);
                
                  // Setting position to make sure there are no seems.
                  // For rounding errors, there might be tiny seems if we keep original transform.
                  lvl.transform.position = lvl.transform.position - lvl.startPos.position + lastVec + (Vector3) lp.offset;
                
                  // Read after the move, so the next block attaches to this block's new end
                  // position.
                  lastVec = lvl.endPos.position;
                
                  // Only the first block that loads sets the spawn point.
                  if (spawnPos == null) spawnPos = lvl.spawnPos;
              }

              // Start of every block plus the end of the last one, so n blocks give n+1 points for
              // the background terrain.
              var mountainPositions =
                levelParts.Select(lp => lp.startPos.position)
                .Concat(levelParts.Last().endPos.position).ToList();
              
              level.reference.GetComponentInChildren<BlockLevelBackgroundTerrains>().opt().each(bk => 
                bk.regenerateBackgrounds(mountainPositions, spawnPos.position, force: true));

              // Blocks are activated only after all of them have been positioned.
              foreach (var lp in levelParts) {
                lp.gameObject.SetActive(true);
              }
              
              // Every frame, the index steps one block at a time toward the block whose start/end
              // x range holds the car (or the spawn x before the car exists). It then sets
              // bottomLineY to that block's start y plus its deathOffset. For example, with blocks
              // spanning 0–50, 50–100 and 100–150 and the car at x 120, the index walks from 0 to
              // 2.
              tracker.track(levelGo.EveryFrame(() => {
                var carXPos = car ? car.body.transform.position.x : spawnPos.position.x;
                
                while (carXPos < levelParts[currentDrivingIdx].startPos.position.x && currentDrivingIdx - 1 >= 0) {
                  --currentDrivingIdx;
                }
                while (carXPos > levelParts[currentDrivingIdx].endPos.position.x && currentDrivingIdx + 1 < levelParts.Count) {
                  ++currentDrivingIdx;
                }
                
                level.reference.bottomLineY = levelParts[currentDrivingIdx].startPos.position.y + levelParts[currentDrivingIdx].deathOffset;
                return true;
              }));
              
              return spawnPos;
            });
            // Stops construction if the level root or a start transform is missing.
            if (!levelGo || !levelStart) throw new Exception($"Can't initialize level. [scene name={SceneManager.GetActiveScene().name}]" + 
              $"[levelGO={levelGo}][startPos={levelStart}]");

            // Initializing fields and components.
            realStartTime = Time.realtimeSinceStartup;
            // Time-keeping baselines; Time.time drives play time, and the real-time and frame
            // values drive the FPS figure.
            startedDrivingTime = Time.time;
            startFrame = Time.frameCount;
            car = Object.Instantiate(carPrefab);
            // The car receives the world's starting HP, and its sprites are paired with the
            // level's car audio group when sprites are given.
            car.init(true, world.playerStartingHp, carSprites.map(tpl => tpl.add(worldLp.reference.carAudioGroup)),
              (LevelNumber) levelId
            );
            baseCarWithWheels = F.opt(car as BaseCarWithWheels);

            // Only z is replaced with the world's car depth; x and y come from the start
            // transform.
            car.transform.position = levelStart.transform.position.with3(z: world.carZ);
            carLastPos = car.body.transform.position;
            
            // The play UI is parented to the screen and the pause panel to the UI. Restart and
            // home only push events; the owner of eventStream acts on them.
            var playUI = world.playUIPrefab.clone(parent: backing.gameObject.transform);
            var pausePanel = backing.pausePanelPrefab.clone(parent: playUI.transform);
            pausePanel.restart.onClick.subscribe(_ => eventStream.push(ScreenEventRestartClicked.instance));
            pausePanel.home.onClick.subscribe(_ => eventStream.push(ScreenEventHomeClicked.instance));
            
            // Must run after the car exists, because every play UI init receives the car.
            playUIInit = initializePlayUI(
              playUI, world.tricksGraphicStyleOpt, moveGUIUp, levelId, car.healthOpt.map(_ => _.asVal),
              pausePanel
            );

            // Only advanced cars get the play state, so they can react to it.
            foreach (var advanced in (car as AdvancedCar).opt()) advanced.initAdvanced(_playState);

            // The start marker is hidden once the car has taken its position.
            levelStart.gameObject.SetActive(false);

            // Initializing camera
            var camTransform = backing.backing.camera.transform;
            // currentCameraPos is seeded here so the smoothing in onUpdate starts from the start
            // point and not from the origin.
            currentCameraPos = camTransform.position = levelStart.transform.position.with3(
                z: world.initialCameraZoom
              );
            
            car.finishTrigger.subscribe(_ => finish());
            // A coin counts only while its object is active, and it is deactivated at once, so
            // repeated trigger calls do not count it twice. A level's custom coin sound replaces
            // the default coin audio.
            car.carTrigger.subscribe(c => {
              var go = c.gameObject;
              if (go.activeSelf && c.CompareTag("coin")) {
                go.SetActive(false);
                coins++;
                // Play custom coin sound if one is configured
                var coinSound = worldLp.reference.customCoinSound;
                if (coinSound) coinSound.play();
                else AudioPlayer.play(this.backing.backing.coinAudio);
              }
              else {
                // The star component is destroyed after counting, so the same collider cannot add
                // another star; its object stays in the scene.
                var achievementStar = go.GetComponent<AchievementStar>();
                if (achievementStar) {
                  _achievementStars.value++;
                  Object.Destroy(achievementStar);
                }
              }
            });
            
            prevVelocity = Vector2.zero;
            
            // Entries missing a sprite or sound are logged and skipped; if two entries share a
            // sprite, the later one wins.
            collisionSounds = new Dictionary<int, SoundInfo>();
            foreach (var data in worldLp.reference.hitSoundData) {
              if (data.sprite == null || data.sound == null) {
                Log.error($"Hit Sound Data element is not set in [{worldLp.reference.name}]");
                continue;
              }
              var instanceId = data.sprite.GetInstanceID();
              collisionSounds[instanceId] = data.sound;
            }
            car.collisions.subscribe(carCollision);

            // One ContinuousSoundPlayer is added to the car body per valid entry. Each starts
            // silent and is keyed by sprite id; a repeated sprite adds another component, but only
            // the last one is kept in the map.
            var driveSounds = new Dictionary<int, ContinuousSoundPlayer>();
            Option<ContinuousSoundPlayer> prevSound = F.none<ContinuousSoundPlayer>();
            foreach (var data in worldLp.reference.driveSoundData) {
              if (data.sprite == null || data.sound == null) {
                Log.error($"Drive Sound Data element is not set in [{worldLp.reference.name}]");
                continue;
              }
              
              var instanceId = data.sprite.GetInstanceID();
              var sp = car.body.gameObject.AddComponent<ContinuousSoundPlayer>();
              sp.init(data.sound, playOnEnable: false);
              driveSounds[instanceId] = sp;
            }

            // Each time the touched surface changes, the previous drive sound stops and the one
            // mapped to the new sprite starts, with its volume set to the car's current speed
            // ratio. An unknown sprite or no touch leaves no sound playing.
            foreach (var carWithWheels in baseCarWithWheels) {
              carWithWheels.wheelTouch.subscribe(
                opt => {
                  foreach (var sp in prevSound) sp.stop();
                  prevSound = opt.flatMap(spr =>
                    driveSounds.get(spr.GetInstanceID()).tap(sp => sp.playWithVolume(car.getCurrentSpeedRatio()))
                  );
                }
              );
            }

            // Keeps the active drive sound's volume in step with speed on every car physics step.
            car.onFixedUpdate.subscribe(_ => {
              if (prevSound.isSome) {
                prevSound.get.setVolume(car.getCurrentSpeedRatio());
              }
            });

            var carDriveAudio = this.backing.backing.carDriveAudio;
            // Runs again whenever the sound setting changes. The engine loop plays only if sounds
            // are on, the car allows car audio and the car sprites have no custom audio.
            tracker.track(Settings.soundsEnabled.subscribe(enabled => {
              if (enabled && !car.disableCarAudio && !carSprites.map(cs => cs._2.customAudio != null).getOrElse(false)) {
                carDriveAudio.Play();
                carDriveAudio.outputAudioMixerGroup = worldLp.reference.carAudioGroup;
              }
              else carDriveAudio.Stop();
            }));

            // Set position for finish prefab
            var finishBack = GameObject.Find("Level/Finish");
            if (finishBack != null) {
              // Only z changes, to 0.1, leaving x and y as placed in the level.
              finishBack.transform.localPosition = finishBack.transform.localPosition.with3(z: 0.1f);
            }

            // Set correct interpolation to fix physics issues
            {
              // Covers every Rigidbody2D in every loaded scene, including the block scenes joined
              // above.
              var rigidbodies =
                from i in Enumerable.Range(0, SceneManager.sceneCount)
                let scene = SceneManager.GetSceneAt(i)
                from rb in scene.findObjectsOfTypeAll<Rigidbody2D>()
                select rb;
              foreach (var rb in rigidbodies) {
                rb.interpolation = RigidbodyInterpolation2D.Interpolate;
              }
            }

            // One screen-dirt effect per configured entry, each disposed with the level.
            foreach (var screenDirtData in worldLp.reference.screenDirtOpt.value) {
              tracker.track(new ScreenDirtData.Init(screenDirtData, car));
            }

            // This has to be here because lvlMan checks for instance def
            backing.backing.onFixedUpdate += onFixedUpdate;
            backing.backing.onUpdate += onUpdate;
            DConsole.instance.onShow += onDConsoleShow;
            _instance.value = this.some();
            // Teardown in reverse: unhook ticks and the console, destroy the UI, switch to the
            // default audio mixer snapshots at once, load the empty scene and clear the static
            // instance.
            tracker.track(new Subscription(() => {
              if (Log.isDebug) Log.rdebug($"Unsubscribing from handlers: {this}");
              backing.backing.onFixedUpdate -= onFixedUpdate;
              backing.backing.onUpdate -= onUpdate;
              DConsole.instance.onShow -= onDConsoleShow;
              Object.Destroy(playUI.gameObject);
              // Setting main audio mixer.
              foreach (var snapshot in world.defaultAMSnapshot) {
                snapshot.TransitionTo(0);  
              }
              SceneManager.LoadScene((int) SRScenes.Empty);
              _instance.value = _instance.value.none;
            }));
          }

          // Playing starting sound for level
          worldLp.reference.startSound.playIfSet();
          
          // Callback
          if (_onPlayScreenInitialized != null) {
            // Waiting callbacks fire once with this level and are then dropped; later
            // registrations run at once through onPlayScreenInitialized.
            _onPlayScreenInitialized(this);
            _onPlayScreenInitialized = null;
          }
        }

        /// <summary>
        /// Returns the shared counter, so callers can read and change it. An enum value outside
        /// HEALTH and AMMO throws ArgumentOutOfRangeException.
        /// </summary>
        public IRxRef<uint> getCollectable(Collectible collectible) {
          if (collectible == Collectible.HEALTH) return health;
          else if (collectible == Collectible.AMMO) return ammo;
          else return F.throws<IRxRef<uint>>(
              new ArgumentOutOfRangeException($"Unknown {nameof(Collectible)} value: {collectible}")
            );
        }

        /// <summary>
        /// go gates the drive mode and tilt gates the tilt value in onFixedUpdate; actions is
        /// consumed by the play UI.
        /// </summary>
        public void setControlsActive(bool go, bool tilt, bool actions) {
          _goEnabled.value = go;
          _tiltEnabled.value = tilt;
          _actionsEnabled.value = actions;
        }
        public void setControlsActive(Tpl<bool, bool, bool> tpl) => setControlsActive(tpl._1, tpl._2, tpl._3);
        public void setControlsActive(bool active) => setControlsActive(active, active, active);

        /// <summary>
        /// A snapshot that can be passed back to the tuple overload of setControlsActive to restore
        /// earlier settings.
        /// </summary>
        public Tpl<bool, bool, bool> getActiveControls => F.t(_goEnabled.value, _tiltEnabled.value, _actionsEnabled.value);

        /// <summary>
        /// Picks the init that matches the runtime type of the UI prefab. The first matching test
        /// wins, so a type that derives from another must be tested before it. Anything unmatched
        /// gets the base PlayUI init.
        /// </summary>
        public PlayUI.PlayUI.Init initializePlayUI(
          PlayUI.PlayUI binding,
          UnityOptionGraphicStyle graphicStyleOpt,
          IRxVal<bool> moveGUIUp,
          LevelId levelId,
          Option<IRxVal<uint>> healthOpt,
          PausePanelBinding pausePanel
        ) {
            var constructorParams = new StandardPlayUI.StandardPlayUIConstructorParams(
                world, moveGUIUp, healthOpt, car, graphicStyleOpt, pausePanel,
                _goEnabled, _tiltEnabled, _actionsEnabled
                );
            // Standard-based UIs get the world's play icon before the branch below picks their
            // init.
            foreach (var standard in (binding as StandardPlayUI).opt()) {
              standard.goButtonImage.sprite = world.playIcon;   
            }
            
            if (binding is AdvancedPlayUI advUi) {
              // An advanced UI needs an AdvancedCar; the cast throws if the prefab pairs it with
              // another car type.
              var car = (AdvancedCar) this.car;
              return new AdvancedPlayUI.Init(
                binding: advUi,
                screen: this,
                car: car,
                achievements: world.getAchievements(levelId),
                tricksGraphicStyleOpt: world.tricksGraphicStyleOpt,
                pausePanel: pausePanel,
                goEnabled: _goEnabled,
                tiltEnabled: _tiltEnabled,
                actionsEnabled: _actionsEnabled
              );
            }
            if (binding is RCPlayUI rcb) {
              var init = new RCPlayUI.Init(rcb, constructorParams, _playState);
              // Keeps the finishing place from the RC UI so levelEnded can report it.
              tracker.track(init.onRCFinished.subscribe(place => finishedPlace = F.some(place)));
              return init;
            }
            if (binding is TransformersPlayUI tf) {
              return new TransformersPlayUI.Init(tf, constructorParams, camera);
            }

            if (binding is TankCannonTiltPlayUI ctb) {
              return new TankCannonTiltPlayUI.Init(ctb, constructorParams);
            }
            if (binding is TankPlayUIWithAmmo twa) {
              return new TankPlayUIWithAmmo.Init(twa, constructorParams, ammo);
            }
            if (binding is TankPlayUI tb) {
              return new TankPlayUI.Init(tb, constructorParams);
            }
            if (binding is FirefighterPlayUI ff) {
              return new FirefighterPlayUI.Init(ff, constructorParams);
            }

            if (binding is TrainsPlayUI trains) {
              return new TrainsPlayUI.Init(trains, constructorParams, (LevelNumber) levelId);
            }
            if (binding is SkateboardPlayUI skateboard) {
              // The skateboard UI needs a wheeled car; the cast throws otherwise.
              return new SkateboardPlayUI.Init(skateboard, constructorParams, (BaseCarWithWheels) this.car, ammo);
            }

            // We need to check for least specific play UI init param
            if (binding is StandardPlayUI ps) {
              return new StandardPlayUI.Init(ps, constructorParams);
            }

            return new PlayUI.PlayUI.Init(binding, car, graphicStyleOpt, pausePanel, _actionsEnabled);
        }

        /// <summary>
        /// Drive mode falls back in order: Nothing when go is disabled, AccelerateForward when auto
        /// movement is on, otherwise the UI's mode. Tilt is clamped, or set to 0 when tilt is
        /// disabled.
        /// </summary>
        void onFixedUpdate() {
          var carInput = playUIInit.carInput;
          car.updatePhysics(
            _goEnabled.value
              ? autoMovementOn ? BaseCar.DriveMode.AccelerateForward : carInput.driveMode
              : BaseCar.DriveMode.Nothing,
            _tiltEnabled.value ? Mathf.Clamp(carInput.tilt, -1, 1) : 0
          );

          if (car is AdvancedCar advanced)
          {
            if (!advanced.startedDriving) {
              startedDrivingTime = Time.time;
            }
          }
          // Once the state leaves PLAYING, currentTime stops, so levelPlayTime is frozen at the
          // end value.
          if (_playState.value == PlayState.PLAYING) currentTime = Time.time;
          
          // car sound
          {
            // The car counts as driving when its sound drive mode is not Nothing and its wheels
            // are not locked; cars without wheels skip the wheel check.
            var carIsDriving =
              !(car.driveModeForSounds == BaseCar.DriveMode.Nothing) &&
              baseCarWithWheels.fold(true, c => !c.wheelPositionsLocked);
            // Custom sound
            if (car.carSprites && car.carSprites.customAudio) {
              car.carSprites.customAudio.fixedUpdate(carIsDriving);
            }
            else {
              var velocityMag = car.body.velocity.magnitude;
              // For example, at speed 10 while driving the pitch is 0.8 + 10 × 0.05 = 1.3; when
              // idle it stays at 0.8.
              backing.backing.carDriveAudio.pitch =
                // Predetermined pitch + pitch modifier.
                0.8f + (carIsDriving ? velocityMag * 0.05f : 0f);
            }
          }

          // A sudden change in velocity between steps, such as a hard landing, shakes the camera
          // for half a second. gotForce suppresses this for forces applied on purpose.
          if (pauseShake < 0 && (prevVelocity - car.body.velocity).magnitude > backing.backing.cameraShakeThreshold) {
            shakeSeconds = 0.5f;
            if (worldLp.reference.carShakeSound) worldLp.reference.carShakeSound.play();
          }
          pauseShake--;
          prevVelocity = car.body.velocity;
          
          // The car body's position is sampled in physics steps, so this is path length, not
          // straight-line distance from the start.
          distance += (carLastPos - car.body.transform.position).magnitude;
          carLastPos = car.body.transform.position;
        }

        /// <summary>
        /// Testing shortcuts: R ends as a test-restart win and requests a restart, A toggles
        /// auto-accelerate, and F wins at once and skips the camera update for this frame.
        /// </summary>
        void onUpdate() {
          if (TestingShortcuts.enabled) {
            if (Input.GetKeyDown(KeyCode.R)) {
              finishWithoutDelay(F.none<float>(), true);
              eventStream.push(ScreenEventRestartClicked.instance);
            }

            if (Input.GetKeyDown(KeyCode.A)) autoMovementOn = !autoMovementOn;

            if (Input.GetKeyDown(KeyCode.F)) {
              finishWithoutDelay(F.none<float>());
              return;
            }
          }

          // Faster cars pull the camera z back by cameraSpeedZoom × speed. For example, 0.5 × 10
          // lowers z by 5; with OnlyX, the signed x velocity is used instead. A custom zoom
          // replaces the whole result.
          var speedZoomModifier = world.cameraSpeedZoom *
            (world.cameraSpeedZoomMode == WorldBinding.CameraSpeedZoomMode.OnlyX ? car.body.velocity.x : car.body.velocity.magnitude);

          var carPos = car.body.transform.position;
          var cameraPosZ = world.initialCameraZoom - speedZoomModifier;
          foreach (var zoom in customCameraZoom) cameraPosZ = zoom;

          var cameraPos = new Vector3(carPos.x, carPos.y, cameraPosZ);
          
          // Keeps the camera from dropping below 4 units above the current block's bottom line.
          if (cameraPos.y < MIN_CAMERA_Y + level.reference.bottomLineY) {
            cameraPos.y = MIN_CAMERA_Y + level.reference.bottomLineY;
          }
          
          cameraPos += world.cameraOffset;
          
          // With tracker bounds, x is shifted by xOffset and the car's y is remapped from [yMin,
          // yMax] into that range narrowed by yOffset at each end. A NaN or infinite result is
          // ignored and the earlier y is kept.
          foreach (var trackBounds in level.reference.cameraTracker.value) {
            cameraPos.x += trackBounds.xOffset;
            var mappedYPos = MathUtils.remap(carPos.y, trackBounds.yMin, trackBounds.yMax,
              trackBounds.yMin + trackBounds.yOffset,
              trackBounds.yMax - trackBounds.yOffset
            );
            if (!float.IsNaN(mappedYPos) && !float.IsInfinity(mappedYPos)) cameraPos.y = mappedYPos;
          }

          // The two shakes add together; each adds a random offset of its magnitude every frame
          // until its time runs out.
          if (world.enableCameraShake) {
            // Shake
            if (shakeSeconds > 0) {
              shakeSeconds -= Time.deltaTime;

              cameraPos += Random.onUnitSphere * backing.backing.cameraShakeMagnitude;
            }

            if (customShakeSeconds > 0) {
              customShakeSeconds -= Time.deltaTime;
              cameraPos += Random.onUnitSphere * customShakeMagnitude;
            }
          }

          var moveCam = moveCamera;

          // In the editor, holding the right mouse button stops the camera following, and the
          // distance readout updates.
          if (Application.isEditor) {
            if (Input.GetMouseButton(1)) {
              moveCam = false;
            }

            backing.backing.distanceText.text = $"{distance:F} m";
          }
          if (moveCam) {
            var changeSpeed = world.cameraMoveChangeSpeed;
            foreach (var moveSpeed in customCameraMoveSpeed) changeSpeed = moveSpeed;
            var changeZoomSpeed = world.cameraZoomChangeSpeed;
            // The custom offset eases toward its target over its duration, separately from the
            // position smoothing below.
            currentCameraOffset = Vector3.SmoothDamp(currentCameraOffset, customCameraOffset.offset,
              ref cameraOffsetVelocity, customCameraOffset.duration);

            foreach (var zoomSpeed in customCameraZoomSpeed) changeZoomSpeed = zoomSpeed;
            // Each axis closes the gap by deltaTime × speed per frame; with speed 5 and 0.02 s
            // frames that is 10 % of the gap. Zoom (z) has its own speed.
            currentCameraPos = new Vector3(
              Mathf.Lerp(currentCameraPos.x, cameraPos.x, Time.deltaTime * changeSpeed),
              Mathf.Lerp(currentCameraPos.y, cameraPos.y, Time.deltaTime * changeSpeed),
              Mathf.Lerp(currentCameraPos.z, cameraPos.z, Time.deltaTime * changeZoomSpeed)
            );

            var targetCameraPos = currentCameraPos + currentCameraOffset;
            // While the chase controller is active, it takes the smoothed target and decides the
            // final camera position.
            var finalCameraPos = chaseController.state == CameraChaseController.ChaseState.None ? targetCameraPos :
              chaseController.getCameraPos(camera.transform.position, targetCameraPos);
            camera.transform.position = finalCameraPos;
          }

          // Both the death line and the car's own lost flag lead to lose, which acts only once.
          if (carPos.y < DEATH_Y + level.reference.bottomLineY) lose();

          if (car.lost) {
            lose();
          }
        }

        /// <summary>
        /// Returning to this screen after a parental gate lifts the pause.
        /// </summary>
        public override void onBecomeActive() {
          base.onBecomeActive();
          if (paused) resume();
        }

        /// <summary>
        /// A parental gate pauses the level and keeps it alive. Any other destination kills the
        /// camera rotation tween and resets the rotation before leaving.
        /// </summary>
        public override bool onLeaveTo(IUsableScreen newScreen) {
          if (newScreen.screenType == ScreensEnum.ParentalGate) {
            pause();
            return true;
          }
          else {
            foreach (var ra in currentRotationAnim) ra.Kill();
            camera.transform.localRotation = Quaternion.identity;
            return base.onLeaveTo(newScreen);
          }
        }

        void pause() {
          paused = true;
          stopTime.active = true;
        }

        void resume() {
          paused = false;
          stopTime.active = false;
        }

        /// <summary>
        /// Acts only while PLAYING, so a second loss or a loss after finishing does nothing.
        /// </summary>
        public void lose() {
          if (_playState.value != PlayState.PLAYING) return;

          _playState.value = PlayState.LOST;
          levelEnded(won: false, coinMultiplier: F.none<float>(), testModeRestart: false);
        }

        /// <summary>
        /// Marks FINISHED at once so later loss checks are ignored. The finish sound survives scene
        /// loads, and the win is reported after finishDelaySeconds.
        /// </summary>
        void finish() {
          if (_playState.value != PlayState.PLAYING) return;

          _playState.value = PlayState.FINISHED;

          if (worldLp.reference.finishSound && level.reference.playLevelFinishSound) {
            Object.DontDestroyOnLoad(worldLp.reference.finishSound.play().gameObject);
          }

          playUIInit.completedLevel(levelPlayTime);

          // A coin multiplier is set only when the car has a CargoDeliveryChecker that has lost
          // its cargo; otherwise it is none.
          var coinMultiplier =
            car
            .GetComponent<CargoDeliveryChecker>()
            .opt()
            .filter(c => !c.hasCargo)
            .map(c => c.coinMultiplierOnFailure);

          ASync.WithDelay(
            finishDelaySeconds, () => finishWithoutDelay(coinMultiplier), backing.backing
            // Doesn't pause when paused.
          );
        }

        /// <summary>
        /// Has no state guard, so test shortcuts can force a win from any state.
        /// </summary>
        void finishWithoutDelay(Option<float> coinMultiplier, bool testModeRestart = false) {
          _playState.value = PlayState.WON;
          levelEnded(won: true, coinMultiplier: coinMultiplier, testModeRestart: testModeRestart);
        }

        /// <summary>
        /// Stops the engine loop and reports results. For example, 600 frames over 10 real seconds
        /// gives 60 FPS. maxSpeedReached carries the world's configured maximum speed.
        /// </summary>
        void levelEnded(bool won, Option<float> coinMultiplier, bool testModeRestart) {
          backing.backing.carDriveAudio.Stop(); // Prevents engine sound from playing throughout the game
          var time = Time.realtimeSinceStartup - realStartTime;
          var frames = Time.frameCount - startFrame;
          var framesPerSecond = frames / time;
          
          _finished.push(new LevelCompletedData(
            won:
              won,
            coinsEarned:
              coins,
            achievementStarsEarned:
              _achievementStars.value,
            levelPlayTime:
              levelPlayTime,
            framesPerSecond:
              framesPerSecond,
            advancedData:
              (car as AdvancedCar).opt().map(adv => adv.toLevelCompletedData()),
            distance:
              distance,
            maxSpeedReached:
            world.carPhysics.maxSpeed,
            finishedPlace:
              finishedPlace,
            coinMultiplier:
            coinMultiplier,
            testModeRestart:
            testModeRestart
          ));
          // Cleared after reporting so a later report does not repeat the place or distance.
          this.finishedPlace = F.none<FinishPlace>();
          distance = 0;
        }

        /// <summary>
        /// Called when a force is applied to the car, so the resulting velocity jump does not shake
        /// the camera.
        /// </summary>
        public void gotForce() => pauseShake = 5;
        public bool shakeIsPaused => pauseShake >= 0;

        /// <summary>
        /// The hit sound comes first from a SoundOnCarCollision on the other body. Failing that,
        /// the sprite of the hit collider, then of its body, is looked up in collisionSounds; with
        /// no sprite, nothing plays.
        /// </summary>
        void carCollision(Collision2D col) {
          SoundInfo infoObj = null;

          if (col.rigidbody && col.rigidbody.gameObject) {
            var soundComponent = col.rigidbody.gameObject.GetComponent<SoundOnCarCollision>();
            if (soundComponent) infoObj = soundComponent.sound;
          }

          if (infoObj == null) {
            // Figure out sprite, for the level wide hit sound
            Sprite sprite = null;
            if (col.collider && col.collider.gameObject) {
              // background object
              sprite = getSpriteForSound(col.collider.gameObject);
            }

            if (!sprite) {
              if (col.rigidbody && col.rigidbody.gameObject) {
                // object
                sprite = getSpriteForSound(col.rigidbody.gameObject);
              }
            }

            if (!sprite) return;

            // We're getting hit sound depending on sprite of the collided object
            // So for eg, if Car hits MetalFence, we're getting sound of MetalFence object
            var instanceId = sprite.GetInstanceID();
            collisionSounds.TryGetValue(instanceId, out infoObj);
          }

          if (infoObj != null) {
            var velocityMag = col.relativeVelocity.magnitude;
            var bounciness = col.collider.sharedMaterial ? col.collider.sharedMaterial.bounciness : 0;

            // Bouncy surfaces count as softer hits. For example, relative speed 9 with bounciness
            // 0.5 gives 6; anything below 2 stays silent.
            velocityMag /= 1 + bounciness;
            if (velocityMag < 2) return;

            // Prevents from playing too many hit sounds
            var soundId = infoObj.GetInstanceID();
            var counter = 0;
            activeCollisionSounds.TryGetValue(soundId, out counter);

            // Slow hits (under 8) play only if no play of this sound is active. Fast hits allow up
            // to 4 at once, or the sound's own maximum when it uses a custom delay.
            var play = velocityMag < 8f ? counter < 1 : counter < 4;
            if (infoObj.customDelay) {
              play = velocityMag < 8f ? counter < 1 : counter < infoObj.maxSimultaneousSounds;
            }
            
            if (play) {
              counter++;
              var audioSource = infoObj.play();
              // For example, a hit at 4 plays at half volume; hits of 8 and above keep full
              // volume.
              if (velocityMag < 8f) {
                // 2(min velocity) - 8(max velocity)
                audioSource.volume *= velocityMag / 8f;
              }

              activeCollisionSounds[soundId] = counter;

              var delay = 0.2f;
              if (infoObj.customDelay) {
                delay = infoObj.delayBetweenSounds;
              }
              
              // Frees the slot after 0.2 s, or after the sound's own delay when it uses a custom
              // delay.
              ASync.WithDelay(delay, () => {
                activeCollisionSounds[soundId]--;
              });
            }
          }
        }

        /// <summary>
        /// A SpriteRenderer's sprite wins; otherwise a SpriteSoundReference's sprite is used;
        /// otherwise null.
        /// </summary>
        static Sprite getSpriteForSound(GameObject go) {
          var spr = go.GetComponent<SpriteRenderer>();
          if (spr && spr.sprite) return spr.sprite;
          var hit = go.GetComponent<SpriteSoundReference>();
          return hit ? hit.sprite : null;
        }

        /// <summary>
        /// When the level part enables distance falloff, volume follows its curve and maximum
        /// distance from the given position; otherwise it is 1.
        /// </summary>
        public float soundEffectVolume(Vector3 position) => 
          world && worldLp.reference.useSoundEffectPlayerDistance
            ? ContinuousSoundInfo.calculateVolume(
              position, worldLp.reference.soundDistanceCurve, worldLp.reference.soundMaxDistance
            )
            : 1;

        /// <summary>
        /// Back handling is left entirely to the play UI.
        /// </summary>
        public override bool handleBack() => playUIInit.handleBack();
        /// <summary>
        /// Time from the start of driving to now, or to the moment the state left PLAYING.
        /// </summary>
        public float levelPlayTime => currentTime - startedDrivingTime;

        /// <summary>
        /// Chase state lives in chaseController, which onUpdate consults each frame while
        /// moveCamera is on.
        /// </summary>
        public void setChase(Transform target, float duration, float zoom) => 
          chaseController.chase(target, duration, zoom);

        /// <summary>
        /// Starts the return from the camera's current position over the given duration.
        /// </summary>
        public void resetChase(float duration) =>
            chaseController.resetChase(duration, backing.backing.camera.transform.position);
        /// <summary>
        /// Kills any running rotation tween first, so only one rotates the camera; onLeaveTo kills
        /// it and resets the rotation.
        /// </summary>
        public void setRotationOffset(Vector3 rotation, float duration, Ease easeType) {
          foreach (var t in currentRotationAnim) t.Kill();
          currentRotationAnim = camera.transform.DOLocalRotate(rotation, duration).SetEase(easeType).some();
        }

        /// <summary>
        /// Debug win with fixed coin, FPS, distance and speed values; it does not change the play
        /// state.
        /// </summary>
        void testFinishedAct(Option<uint> place) => _finished.push(new LevelCompletedData(
          won: true,
          coinsEarned: 111,
          achievementStarsEarned: _achievementStars.value,
          levelPlayTime: levelPlayTime,
          framesPerSecond: 100,
          advancedData: (car as AdvancedCar).opt().map(_ => _.toLevelCompletedData()),
          distance: 10000,
          maxSpeedReached: 20,
          finishedPlace: place.map(p => new FinishPlace(p)),
          coinMultiplier: F.none<float>(),
          testModeRestart: false
        ));

        /// <summary>
        /// Each time the console opens, debug entries are registered: five place finishes for RC
        /// levels, otherwise one Finish. The registrations are released with the level.
        /// </summary>
        void onDConsoleShow(DConsole dc) {
          var r = dc.registrarFor("PlayScreen");
          tracker.track(
            playUIInit is RCPlayUI.Init ? 
              Enumerable.Range(1, 5).Select(
                place => r.register($"Finished {place} place", () => testFinishedAct(((uint) place).some())))
                .ToImmutableList().asSubscription() :
              r.register("Finish", () => testFinishedAct(Option<uint>.None))
          );
        }
      }
    }
  }
}

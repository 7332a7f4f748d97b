/*
 * Drives whole levels on the play screen through its play UIs. play registers a world scene and a
 * block scene, loads both, and hands back the LevelInit that the screen starts from. The helpers
 * feed pointer events, collisions and triggers straight to game objects, and EngineLoop advances
 * simulated frames and time between the assertions. Results, screen events and CodeEvent names are
 * gathered into per-test lists. Dispose clears the play screen's static level instance so the next
 * test starts without a level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Code;
using Assets.Code.Advanced;
using Assets.Code.Cars;
using Assets.Code.Cars.Projectiles;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Transformers;
using Assets.Code.Triggers;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.modules.code_events.Events;
using Code.LevelBlocks;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.unity_serialization;
using game_general.Utils.Behaviours;
using Spine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Playing a level: the play screen as the level loader starts it, its play UIs, and the level scripts beside them.</summary>
public class PlayTests : EngineTest {
  /// <summary>
  /// Screen events passed on through play's onEvent, in the order they were raised.
  /// </summary>
  readonly List<ScreenEvent> events = new List<ScreenEvent>();
  /// <summary>
  /// Finish results from level.finished. Each test expects at most one.
  /// </summary>
  readonly List<LevelCompletedData> results = new List<LevelCompletedData>();
  /// <summary>
  /// Names of Logged code events as they fire, used to check order and that each fires only once.
  /// </summary>
  readonly List<string> log = new List<string>();
  /// <summary>
  /// Banner visibility handed to play. Setting it true lifts the HUD.
  /// </summary>
  readonly IRxRef<bool> banner = RxRef.a(false);

  /// <summary>
  /// CodeEvent that appends its game object's name to the shared log when fired.
  /// </summary>
  class Logged : CodeEvent {
    public List<string> log;
    public override void onEvent() => log.Add(name);
  }

  /// <summary>
  /// Wraps one Logged event named after the game object, ready to be set into a component's
  /// CodeEvent[] field.
  /// </summary>
  CodeEvent[] logged(string name) {
    var e = new GameObject(name).AddComponent<Logged>();
    e.log = log;
    return new CodeEvent[] { e };
  }

  /// <summary>
  /// The play screen keeps the running level in a private static reactive property. It is reset to
  /// None through reflection before the engine teardown.
  /// </summary>
  public override void Dispose() {
    ((IRxRef<Option<PlayScreen.Init.LevelInit>>) typeof(PlayScreen).GetProperty("_instance", BindingFlags.Static | BindingFlags.NonPublic)
      .GetValue(null)).value = F.none<PlayScreen.Init.LevelInit>();
    base.Dispose();
  }

  /// <summary>
  /// Reads a field by name, public or private, searching the declaring type and then each base
  /// type. An unknown name throws ArgumentException carrying the field name.
  /// </summary>
  static A get<A>(object target, string field) {
    for (var t = target.GetType(); t != null; t = t.BaseType) {
      var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
      if (f != null) return (A) f.GetValue(target);
    }
    throw new ArgumentException(field);
  }

  static void down(Component c) => ExecuteEvents.Execute(c.gameObject, new PointerEventData(null), ExecuteEvents.pointerDownHandler);
  static void up(Component c) => ExecuteEvents.Execute(c.gameObject, new PointerEventData(null), ExecuteEvents.pointerUpHandler);
  static void click(Component c) => ExecuteEvents.Execute(c.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);

  /// <summary>A level block scene: its start, end and spawn spots.</summary>
  static void block(string name, Vector3 end) => SceneManager.register(name, () => {
    // The block's end and spawn spots are placed when the scene loads. The spawn at (1, 1) is
    // where the car is put.
    var b = Prefabs.scene<LevelBlockBinding>(name);
    b.endPos.localPosition = end;
    b.spawnPos.localPosition = new Vector3(1, 1);
  });

  /// <summary>Loads a world's level made of blocks and starts it on the play screen with <paramref name="playUI"/>, as the level loader does.</summary>
  internal static PlayScreen.Init.LevelInit play<UI>(
    UI playUI, BaseCar car, Action<WorldBinding> setup = null, CarSprites look = null, IRxVal<bool> banner = null,
    Act<ScreenEvent> onEvent = null
  ) where UI : PlayUI {
    // The world scene builder clears four sound clips on the level's world binding.
    SceneManager.register("world", () => {
      var part = Prefabs.scene<Level>("Level").worldBindingLp;
      part.customCoinSound = part.carShakeSound = part.finishSound = part.startSound = null;
    });
    block("hill", new Vector3(10, 2));
    // The world scene loads first, then the hill block is added alongside it. Both must be
    // registered before they load.
    SceneManager.LoadScene("world");
    SceneManager.LoadScene("hill", LoadSceneMode.Additive);
    AudioPlayer.init(new AudioPlayer(Prefabs.asset<AudioBinding>()));
    var world = Prefabs.asset<WorldBinding>();
    world.playUIPrefab = playUI;
    world.carPhysics = car;
    setup?.Invoke(world);
    // The screen's camera is tagged MainCamera when created.
    var screen = new PlayScreen.Init(Prefabs.scene<PlayScreen>(setUp: s => s.camera.tag = "MainCamera"), Prefabs.asset<PausePanelBinding>());
    var stream = new Subject<ScreenEvent>();
    if (onEvent != null) stream.subscribe(onEvent);
    // The level is made of two hill parts, the second offset by (5, 10). A car look is attached to
    // a new CarBinding only when one is given.
    return new PlayScreen.Init.LevelInit(
      screen, car, F.opt(look).map(l => F.t(Prefabs.scriptable<CarBinding>(), l)), world, "1", new LevelId(0),
      banner ?? RxRef.a(false), stream, F.some(new WorldModel.BlockLevelData("world", new[] {
        new WorldModel.BlockLevelData.BlockLevelPart("hill", Vector2.zero),
        new WorldModel.BlockLevelData.BlockLevelPart("hill", new Vector2(5, 10))
      }))
    );
  }

  /// <summary>
  /// Builds a serialized option wrapper by setting its private _isSome and _value fields, since
  /// these types expose no constructor taking a value.
  /// </summary>
  internal static UnityOption some<UnityOption, A>(A value) where UnityOption : new() {
    var opt = new UnityOption();
    set(opt, "_isSome", true);
    set(opt, "_value", value);
    return opt;
  }

  static Collider2D thing(string tag, Vector3 at = default(Vector3)) {
    var c = new GameObject(tag) { tag = tag }.AddComponent<BoxCollider2D>();
    c.transform.position = at;
    return c;
  }

  /// <summary>
  /// Sends a ground contact to both wheels so the car counts as on the ground for that frame.
  /// </summary>
  static void onGround(BaseCarWithWheels car) {
    foreach (var wheel in new[] { car.leftWheel, car.rightWheel })
      EngineLoop.send(wheel.gameObject, "OnCollisionStay2D", new Collision2D(thing("street"), Vector2.zero));
  }

  static void press(Component c) {
    down(c);
    up(c);
  }

  /// <summary>
  /// Sends a trigger enter to the car body, as when the car drives into a coin, star or finish.
  /// </summary>
  static void touch(BaseCar car, Collider2D c) => EngineLoop.send(car.body.gameObject, "OnTriggerEnter2D", c);

  [Fact]
  public void aLevelIsStitchedFromItsBlocksAndDrivenWithTheStandardUIThroughCoinsStarsAndPauseToItsFinish() {
    var ui = Prefabs.asset<StandardPlayUI>();
    set(ui, "tiltPrefab", some<DualButtonOption, DualButtonModule>(Prefabs.asset<DualButtonModule>()));
    var level = play(ui, Prefabs.asset<Car>(), onEvent: events.Add);
    level.finished.subscribe(results.Add);
    var car = level.car;
    var blocks = Object.FindObjectsOfType<LevelBlockBinding>().OrderBy(b => b.transform.position.x).ToArray();
    // The second block starts at the first block's end plus its part offset: (10, 2) + (5, 10) =
    // (15, 12). The car starts at the spawn spot.
    Assert.Equal(new Vector3(15, 12), blocks[1].startPos.position);
    Assert.Equal(new Vector2(1, 1), (Vector2) car.transform.position);
    EngineLoop.frame();

    var hud = Object.FindObjectOfType<StandardPlayUI>();
    down(hud.goZone);
    EngineLoop.frames(3);
    Assert.True(car.body.velocity.x > 0);
    up(hud.goZone);
    var tilt = hud.GetComponentInChildren<DualButtonModule>();
    down(tilt.leftImage);
    EngineLoop.frames(3);
    // Holding the left tilt button turns the car with positive angular velocity.
    Assert.True(car.body.angularVelocity > 0);
    up(tilt.leftImage);

    var coin = thing("coin");
    touch(car, coin);
    touch(car, new GameObject("star").AddComponent<AchievementStar>().gameObject.AddComponent<BoxCollider2D>());
    // The touched coin is hidden. The star raises the achievement star count to 1.
    Assert.False(coin.gameObject.activeSelf);
    Assert.Equal(1, level.achievementStars.value);

    // Pausing sets the time scale to 0. Restart and home still raise their screen events in order
    // while paused.
    click(get<Component>(hud, "pauseButton"));
    Assert.Equal(PlayUI.PauseState.PAUSED, level.pauseState.value);
    Assert.Equal(0, Time.timeScale);
    var pause = hud.GetComponentInChildren<PausePanelBinding>();
    click(pause.restart);
    click(pause.home);
    Assert.IsType<ScreenEventRestartClicked>(events[0]);
    Assert.IsType<ScreenEventHomeClicked>(events[1]);
    click(pause.resume);
    Assert.Equal(1, Time.timeScale);

    // Reaching the finish sets FINISHED at once. The WON state and the single result follow after
    // about half a second.
    touch(car, thing("Finish"));
    Assert.Equal(PlayScreen.PlayState.FINISHED, level.playState.value);
    Assert.Empty(results);
    EngineLoop.runFor(0.6f);
    Assert.Equal(PlayScreen.PlayState.WON, level.playState.value);
    var result = results.Single();
    Assert.True(result.won);
    Assert.Equal(1, result.coins);
    Assert.Equal(1, result.achievementStars);
  }

  [Fact]
  public void theDeathLineFollowsTheBlockUnderTheCarAndFallingBelowItLosesTheLevel() {
    var level = play(Prefabs.asset<StandardPlayUI>(), Prefabs.asset<Car>());
    level.finished.subscribe(results.Add);
    var body = level.car.body.transform;
    // The same height of −50 is still safe over the first block but loses over the second, which
    // sits 10 units higher. The death line's height follows the block under the car.
    body.position = new Vector3(5, -50);
    EngineLoop.frames(2);
    Assert.Equal(PlayScreen.PlayState.PLAYING, level.playState.value);
    body.position = new Vector3(20, -50);
    EngineLoop.frames(2);
    Assert.Equal(PlayScreen.PlayState.LOST, level.playState.value);
    Assert.False(results.Single().won);
  }

  [Fact]
  public void anRCTurboSpeedsTheCarForItsDurationOncePerCooldownAndTheRaceEndsWithTheFinishPlace() {
    var ui = Prefabs.asset<RCPlayUI>();
    var car = Prefabs.asset<Car>();
    var fast = Prefabs.asset<Car>();
    // The turbo uses a faster car's speed parameters, 60 against the base car's 20, for 1 s with a
    // 3 s cooldown.
    fast.maxSpeed = 60;
    set(ui, "turboParameters", new CarSpeedParameters(fast));
    set(ui, "turboDuration", 1f);
    set(ui, "turboCooldown", 3f);
    set(ui, "turboSound", null);
    var exhaust = Prefabs.scene<RCTurboParticles>("exhaust", car.transform);
    set(exhaust, "particles", new[] { exhaust.gameObject.AddComponent<ParticleSystem>() });
    // The auto-played rival exists before the level starts, so it takes part in the race.
    var rival = Prefabs.scene<CarAutoPlay>();
    rival.car = Prefabs.scene<Car>("rival");
    EngineLoop.frame();
    var level = play(ui, car);
    level.finished.subscribe(results.Add);
    var hud = Object.FindObjectOfType<RCPlayUI>();
    var flame = level.car.GetComponentInChildren<ParticleSystem>();
    Assert.False(flame.emission.enabled);

    // The turbo raises maxSpeed and turns on the exhaust emission. Both revert after the 1 s
    // duration.
    click(get<Component>(hud, "turbo"));
    Assert.Equal(60, level.car.maxSpeed);
    Assert.True(flame.emission.enabled);
    EngineLoop.runFor(1.1f);
    Assert.Equal(20, level.car.maxSpeed);
    Assert.False(flame.emission.enabled);
    // A second click during the cooldown does nothing. Two more seconds complete the cooldown, the
    // fill image reaches 1 and the turbo fires again.
    click(get<Component>(hud, "turbo"));
    Assert.Equal(20, level.car.maxSpeed);
    EngineLoop.runFor(2);
    Assert.Equal(1, get<Image>(hud, "turboImage").fillAmount);
    click(get<Component>(hud, "turbo"));
    Assert.Equal(60, level.car.maxSpeed);

    // The rival finishes first, so the player's result records place 2.
    touch(rival.car, thing("Finish"));
    touch(level.car, thing("Finish"));
    EngineLoop.runFor(0.6f);
    Assert.Equal(2u, results.Single().finishPlaceOpt.get.place);
  }

  [Fact]
  public void theStandardUIsBackButtonReversesWhileGoIsOnItsHealthBarShowsTheHpAndABannerLiftsIt() {
    var ui = Prefabs.asset<StandardPlayUI>();
    var back = Prefabs.scene<BackButtonBinding>("back", ui.transform);
    // The back button's pressed and released events go to the log, so the test can tell whether a
    // press went through.
    back.backButton.buttonPressed = logged("pressed");
    back.backButton.buttonReleased = logged("released");
    set(ui, "backButtonOpt", some<BackButtonBindingOption, BackButtonBinding>(back));
    set(ui, "healthBar", some<HealthBarBindingOption, HealthBarBinding>(Prefabs.scene<HealthBarBinding>("hp", ui.transform)));
    var level = play(ui, Prefabs.asset<Car>(), world => set(world, "_playerStartingHp", some<UnityOptionInt, int>(3)), banner: banner);
    var hud = Object.FindObjectOfType<StandardPlayUI>();
    var bar = get<BlockBar>(hud.GetComponentInChildren<HealthBarBinding>(), "bar");
    // Counts the health bar blocks that show the active sprite.
    Func<int> hp = () => get<List<Image>>(bar, "blocks").Count(b => b.sprite == get<Sprite>(bar, "activeSprite"));
    Assert.Equal(3, hp());
    level.car.healthOpt.get.value = 1;
    Assert.Equal(1, hp());

    var button = hud.GetComponentInChildren<BackButtonBinding>().backButton.button.transform;
    down(button);
    EngineLoop.frames(3);
    Assert.True(level.car.body.velocity.x < 0);
    up(button);
    // With the first control flag off, the go image and the health bar are hidden. A later press
    // on the back button logs nothing more.
    level.setControlsActive(false, true, true);
    Assert.False(hud.goButtonImage.enabled);
    Assert.False(bar.gameObject.activeInHierarchy);
    down(button);
    Assert.Equal(new[] { "pressed", "released" }, log);

    banner.value = true;
    // A visible banner moves the UI root up to y = 75.
    Assert.Equal(75, get<Transform>(hud, "uIPosition").localPosition.y);
  }

  [Fact]
  public void theSkaterJumpsFromTheGroundOncePerCooldownAndFullCollectiblesBuyATimedInvulnerableBoost() {
    var ui = Prefabs.asset<SkateboardPlayUI>();
    var fast = Prefabs.asset<Car>();
    fast.maxSpeed = 60;
    set(ui, "invulnerabilityBoostParams", new CarSpeedParameters(fast));
    var look = Prefabs.asset<CarSprites>();
    look.customAudio = null;
    Prefabs.scene<SkateboardAnimations>("moves", look.transform);
    var level = play(ui, Prefabs.asset<SkateboardCar>(), look: look);
    var board = (SkateboardCar) level.car;
    var hud = Object.FindObjectOfType<SkateboardPlayUI>();
    var jump = get<Component>(hud, "jumpButton");
    EngineLoop.frame();
    onGround(board);
    // The first jump from the ground sets the vertical speed to 30. A second press right after
    // leaves it unchanged.
    press(jump);
    Assert.Equal(30, board.body.velocity.y);
    press(jump);
    Assert.Equal(30, board.body.velocity.y);
    // A second later the jump is still refused, since no new ground contact was sent. After
    // touching the ground again, a press down alone raises the speed from 30 to 60.
    EngineLoop.runFor(1, 0.02f);
    press(jump);
    Assert.Equal(30, board.body.velocity.y);
    onGround(board);
    EngineLoop.frame(0.02f);
    down(jump);
    Assert.Equal(60, board.body.velocity.y);

    var boost = get<Component>(hud, "invulnerabilityButton");
    var collectibles = level.getCollectable(PlayScreen.Collectible.AMMO);
    // With 4 collectibles the boost does nothing. At 7 the bar shows 5 active blocks and the
    // button takes its active color.
    collectibles.value = 4;
    press(boost);
    Assert.Equal(20, board.maxSpeed);
    collectibles.value = 7;
    Assert.Equal(5, get<BlockBar>(hud, "collectiblesBar").activeActions);
    Assert.Equal(get<Color>(hud, "activeInvulnerabilityColor"), get<Image>(hud, "invulnerabilityButtonImage").color);
    // Buying the boost spends every collectible and raises maxSpeed to 60 for about 5 s.
    press(boost);
    Assert.Equal(0u, collectibles.value);
    Assert.Equal(60, board.maxSpeed);
    EngineLoop.runFor(5.1f);
    Assert.Equal(20, board.maxSpeed);
  }

  [Fact]
  public void aTankFiresItsVolleyOncePerCooldownAndFullAmmoCallsOneAirstrike() {
    var ui = Prefabs.asset<TankPlayUIWithAmmo>();
    var look = Prefabs.asset<CarSprites>();
    look.customAudio = null;
    var gun = Prefabs.scene<CarProjectileBinding>("gun", look.transform);
    // A volley of two projectiles, which are counted by their "(Clone)" copies.
    gun.projectileCount = 2;
    var level = play(ui, Prefabs.asset<Car>(), look: look);
    var hud = Object.FindObjectOfType<TankPlayUIWithAmmo>();
    var fire = get<Component>(hud, "fireClick");
    Func<int> shells = () => Object.FindObjectsOfType<ProjectileMovement>().Count(p => p.name.EndsWith("(Clone)"));
    EngineLoop.frame();
    // The first shell leaves at once with a recoil of −10 on x. The second follows within half a
    // second.
    press(fire);
    Assert.Equal(1, shells());
    Assert.Equal(-10, level.car.body.velocity.x);
    EngineLoop.runFor(0.5f);
    Assert.Equal(2, shells());
    // A press during the cooldown fires nothing. After it ends, a press down alone fires again.
    press(fire);
    EngineLoop.runFor(0.6f);
    Assert.Equal(2, shells());
    down(fire);
    Assert.Equal(3, shells());

    var strike = get<Component>(hud, "airstrikeButton");
    Func<int> planes = () => Object.FindObjectsOfType<Transform>().Count(t => t.name == "airstrikePrefab(Clone)");
    var ammo = level.getCollectable(PlayScreen.Collectible.AMMO);
    // An airstrike needs 5 ammo. At 4 the button does nothing, and at 5 one plane is spawned and
    // the ammo goes back to 0.
    ammo.value = 4;
    press(strike);
    ammo.value = 5;
    Assert.Equal(5, get<BlockBar>(hud, "ammoBar").activeActions);
    press(strike);
    Assert.Equal(1, planes());
    Assert.Equal(0u, ammo.value);
  }

  [Fact]
  public void aTanksCannonTurnsWithTheTiltButtonsWithinItsLimits() {
    var ui = Prefabs.asset<TankCannonTiltPlayUI>();
    set(ui, "cannonTiltSpeed", 90f);
    var look = Prefabs.asset<CarSprites>();
    look.customAudio = null;
    var cannon = Prefabs.scene<TankCannonBinding>("cannon", look.transform);
    cannon.minRotateBy = -10;
    cannon.maxRotateBy = 30;
    cannon.cannonTargetGraphics.SetActive(false);
    var level = play(ui, Prefabs.asset<Car>(), look: look);
    var hud = Object.FindObjectOfType<TankCannonTiltPlayUI>();
    var tilt = get<Transform>(hud, "uIPosition").GetComponentInChildren<DualButtonModule>();
    var aim = level.car.carSprites.GetComponentInChildren<TankCannonBinding>();
    Assert.True(aim.cannonTargetGraphics.activeSelf);
    down(tilt.leftImage);
    EngineLoop.runFor(0.2f, 0.02f);
    // 0.2 s at 90°/s gives 18°. Holding on stops at the 30° limit, and the other button stops at
    // −10°, read as 350°.
    Assert.Equal(18, aim.cannon.localEulerAngles.z, 3);
    EngineLoop.runFor(1, 0.02f);
    Assert.Equal(30, aim.cannon.localEulerAngles.z, 3);
    up(tilt.leftImage);
    down(tilt.rightImage);
    EngineLoop.runFor(1, 0.02f);
    Assert.Equal(350, aim.cannon.localEulerAngles.z, 3);
    up(tilt.rightImage);
    // After the play UI init is disposed, holding tilt no longer turns the cannon.
    down(tilt.leftImage);
    ((IDisposable) level.playUIInit).Dispose();
    EngineLoop.runFor(1, 0.02f);
    Assert.Equal(350, aim.cannon.localEulerAngles.z, 3);
  }

  [Fact]
  public void theTrainsSpeedometerFollowsTheTrainsSpeedAndTheFirstLevelShowsItsTip() {
    var level = play(Prefabs.asset<TrainsPlayUI>(), Prefabs.asset<Car>());
    var hud = Object.FindObjectOfType<TrainsPlayUI>();
    Assert.Equal("Tap button to go faster!", get<Text>(hud, "tutorialText").text);
    level.car.body.velocity = new Vector2(20, 0);
    EngineLoop.frame(0.02f);
    // A speed of 20 on x gives the speedometer a target of 0.5.
    Assert.Equal(0.5f, get<SpeedometerBinding>(hud, "speedometer").targetPercentage, 2);
  }

  [Fact]
  public void aTransformerTransformsForItsDurationAndMeanwhileShootsSeekersAtTheClosestTarget() {
    var ui = Prefabs.asset<TransformersPlayUI>();
    set(ui, "transformationSound", null);
    var look = Prefabs.asset<CarSprites>();
    look.customAudio = null;
    // The transformation animation gets empty skeleton data, and seeker projectiles are given a
    // speed of 50.
    Prefabs.scene<TransformingModule>("robot", look.transform).transformationAnimation.skeletonDataAsset.skeletonData = new SkeletonData();
    set(Prefabs.scene<CarSeekingProjectileBinding>("gun", look.transform).projectilePrefab, "speed", 50);
    var level = play(ui, Prefabs.asset<Car>(), look: look);
    var hud = Object.FindObjectOfType<TransformersPlayUI>();
    var button = get<Component>(hud, "actionButton");
    var body = level.car.body;
    Func<int> seekers = () => Object.FindObjectsOfType<SeekingProjectileMovement>().Count(p => p.name.EndsWith("(Clone)"));
    EngineLoop.frame();
    // Transforming sets the body's mass to 2 and swaps the transform image for the shoot image.
    press(button);
    Assert.Equal(2, body.mass);
    Assert.True(get<Image>(hud, "shootImage").gameObject.activeSelf);
    Assert.False(get<Image>(hud, "transformImage").gameObject.activeSelf);

    var target = thing("Targetable", body.position + new Vector2(5, 0)).gameObject.AddComponent<Target>();
    set(target, "onHit", logged("hit"));
    // A target 5 units ahead enters the robot's target area, which shows the target image.
    EngineLoop.send(level.car.carSprites.GetComponentInChildren<TransformingModule>().colliderTargetArea.gameObject, "OnTriggerEnter2D", target.GetComponent<Collider2D>());
    EngineLoop.frame();
    Assert.True(get<Image>(hud, "targetImage").gameObject.activeSelf);
    // Of two presses in a row only one seeker is fired. It hits the target within half a second
    // and is removed.
    press(button);
    press(button);
    Assert.Equal(1, seekers());
    EngineLoop.runFor(0.5f);
    Assert.Equal(new[] { "hit" }, log);
    Assert.Equal(0, seekers());

    // After the transformation ends, the mass returns to 1 and the images switch back.
    EngineLoop.runFor(10);
    Assert.Equal(1, body.mass);
    Assert.True(get<Image>(hud, "transformImage").gameObject.activeSelf);
    Assert.False(get<Image>(hud, "targetImage").gameObject.activeSelf);
  }

  [Fact]
  public void theAdvancedUIDrivesWithGoBrakeAndTiltAndChecksTheLevelsAchievementsAsTheyAreMet() {
    // Achievement 1 is a star. Achievement 2 keeps its default type with a value of 60, shown as a
    // 1:00 time goal.
    var goals = new WorldBinding.LevelAchievments { levelNumber = new LevelNumber(1) };
    goals.achievement1.type = WorldBinding.AchievementType.STAR;
    goals.achievement2.value = 60;
    var level = play(Prefabs.asset<AdvancedPlayUI>(), Prefabs.asset<AdvancedCar>(), world => set(world, "achievements", new List<WorldBinding.LevelAchievments> { goals }));
    var car = (AdvancedCar) level.car;
    var hud = Object.FindObjectOfType<AdvancedPlayUI>();
    GameObject go = get<GameObject>(hud, "goZone"), brake = get<GameObject>(hud, "brakeZone");
    // Runs one frame and reads the drive mode the car reports for its sounds.
    Func<BaseCar.DriveMode> drive = () => {
      EngineLoop.frame(0.02f);
      return car.driveModeForSounds;
    };
    down(go.transform);
    // Go alone accelerates forward and go with brake does nothing. Brake alone reverses.
    Assert.Equal(BaseCar.DriveMode.AccelerateForward, drive());
    down(brake.transform);
    Assert.Equal(BaseCar.DriveMode.Nothing, drive());
    up(go.transform);
    Assert.Equal(BaseCar.DriveMode.AccelerateBackward, drive());
    down(get<DualButtonModule>(hud, "tilt").rightImage);
    drive();
    // The right tilt button sets the tilt to −1.
    Assert.Equal(-1, car.tilt.value);
    level.setControlsActive(false, false, true);
    Assert.False(go.activeSelf);
    Assert.False(get<DualButtonModule>(hud, "tilt").gameObject.activeSelf);

    AchievementInfoBinding star = get<AchievementInfoBinding>(hud, "achievement1"), time = get<AchievementInfoBinding>(hud, "achievement2");
    Assert.Equal("Complete level in 1:00", time.text.text);
    touch(car, new GameObject("star").AddComponent<AchievementStar>().gameObject.AddComponent<BoxCollider2D>());
    Assert.True(star.checkActive.activeSelf);
    Assert.False(time.checkActive.activeSelf);
    touch(car, thing("Finish"));
    Assert.True(time.checkActive.activeSelf);
  }

  [Fact]
  public void aTextBubbleStopsTheCarWithControlsOffTypesItsTextAndClosesGivingThemBack() {
    var level = play(Prefabs.asset<StandardPlayUI>(), Prefabs.asset<Car>());
    var body = level.car.body;
    // The body is put on the Body layer before it meets the sign's trigger.
    body.gameObject.layer = SRLayers.Body;
    body.velocity = new Vector2(10, 0);
    var sign = Prefabs.scene<TextBubbleOnTrigger>();
    var closed = new UnityEvent();
    closed.AddListener(() => log.Add("closed"));
    set(sign, "onClose", closed);
    var bubble = get<TextBubbleBinding>(sign, "textBubble");
    bubble.text.text = "Hi!";
    EngineLoop.frame(0.02f);
    Assert.False(bubble.gameObject.activeSelf);

    // Entering the sign's trigger shows the bubble and turns off all three controls.
    EngineLoop.send(sign.gameObject, "OnTriggerEnter2D", body.gameObject.AddComponent<BoxCollider2D>());
    Assert.True(bubble.gameObject.activeSelf);
    Assert.Equal(F.t(false, false, false), level.getActiveControls);
    EngineLoop.frames(5, 0.02f);
    // The car slows from 10 to 5 within five frames and stands still by 0.3 s.
    Assert.Equal(5, body.velocity.x, 3);
    EngineLoop.runFor(0.3f, 0.02f);
    Assert.Equal(Vector2.zero, body.velocity);
    // The text is typed out over time, "Hi" first and "Hi!" after a second. The bubble then
    // closes, gives the controls back and calls onClose once.
    Assert.Equal("Hi", bubble.text.text);
    EngineLoop.runFor(1);
    Assert.Equal("Hi!", bubble.text.text);
    Assert.True(bubble.gameObject.activeSelf);
    EngineLoop.runFor(1.2f);
    Assert.Equal(F.t(true, true, true), level.getActiveControls);
    Assert.False(bubble.gameObject.activeSelf);
    Assert.Equal(new[] { "closed" }, log);
  }

  [Fact]
  public void aWorldButtonGetsATouchZoneInTheHUDThatFollowsItAndFiresItsEventsOnce() {
    play(Prefabs.asset<StandardPlayUI>(), Prefabs.asset<Car>());
    var lever = Prefabs.scene<WorldUIButton>();
    set(lever, "prefab", Prefabs.asset<UIDownUpForwarder>("tap"));
    set(lever, "onDownCodeEvents", logged("down"));
    set(lever, "onDisableCodeEvents", logged("hidden"));
    set(lever, "disableOnClick", true);
    EngineLoop.frame();
    var hud = Object.FindObjectOfType<StandardPlayUI>();
    var tap = (RectTransform) hud.transform.GetComponentsInChildren<UIDownUpForwarder>().Single(t => t.name == "tap(Clone)").transform;
    // The zone is placed right after the go zone among its siblings.
    Assert.Equal(hud.goZone.transform.GetSiblingIndex() + 1, tap.GetSiblingIndex());
    var x = tap.anchoredPosition.x;
    // Moving the world button right moves its touch zone right as well.
    lever.transform.position += new Vector3(3, 0);
    EngineLoop.frame();
    Assert.True(tap.anchoredPosition.x > x);

    // With disableOnClick set, the first press fires the down event and hides the zone. A later
    // press down fires nothing.
    press(tap);
    down(tap);
    Assert.Equal(new[] { "down", "hidden" }, log);
    Assert.False(tap.gameObject.activeSelf);
  }
}

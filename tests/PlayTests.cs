using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Code;
using Assets.Code.Advanced;
using Assets.Code.Utils;
using Assets.modules.code_events.Events;
using game_general.Utils.Behaviours;
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.PlayUI;
using Code.LevelBlocks;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.unity_serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Playing a level: the play screen as the level loader starts it, its play UIs, and the level scripts beside them.</summary>
public class PlayTests : EngineTest {
  readonly List<ScreenEvent> events = new List<ScreenEvent>();
  readonly List<LevelCompletedData> results = new List<LevelCompletedData>();
  readonly List<string> log = new List<string>();
  readonly IRxRef<bool> banner = RxRef.a(false);

  class Logged : CodeEvent {
    public List<string> log;
    public override void onEvent() => log.Add(name);
  }

  CodeEvent[] logged(string name) {
    var e = new GameObject(name).AddComponent<Logged>();
    e.log = log;
    return new CodeEvent[] { e };
  }

  public override void Dispose() {
    ((IRxRef<Option<PlayScreen.Init.LevelInit>>) typeof(PlayScreen).GetProperty("_instance", BindingFlags.Static | BindingFlags.NonPublic)
      .GetValue(null)).value = F.none<PlayScreen.Init.LevelInit>();
    base.Dispose();
  }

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
    var b = Prefabs.scene<LevelBlockBinding>(name);
    b.endPos.localPosition = end;
    b.spawnPos.localPosition = new Vector3(1, 1);
  });

  /// <summary>Loads a world's level made of blocks and starts it on the play screen with <paramref name="playUI"/>, as the level loader does.</summary>
  PlayScreen.Init.LevelInit play<UI>(UI playUI, BaseCar car, Action<WorldBinding> setup = null, CarSprites look = null) where UI : PlayUI {
    SceneManager.register("world", () => {
      var part = Prefabs.scene<Level>("Level").worldBindingLp;
      part.customCoinSound = part.carShakeSound = part.finishSound = part.startSound = null;
    });
    block("hill", new Vector3(10, 2));
    SceneManager.LoadScene("world");
    SceneManager.LoadScene("hill", LoadSceneMode.Additive);
    AudioPlayer.init(new AudioPlayer(Prefabs.asset<AudioBinding>()));
    var world = Prefabs.asset<WorldBinding>();
    world.playUIPrefab = playUI;
    world.carPhysics = car;
    setup?.Invoke(world);
    var screen = new PlayScreen.Init(Prefabs.scene<PlayScreen>(), Prefabs.asset<PausePanelBinding>());
    var stream = new Subject<ScreenEvent>();
    stream.subscribe(events.Add);
    var level = new PlayScreen.Init.LevelInit(
      screen, car, F.opt(look).map(l => F.t(Prefabs.scriptable<CarBinding>(), l)), world, "1", new LevelId(0), banner, stream,
      F.some(new WorldModel.BlockLevelData("world", new[] {
        new WorldModel.BlockLevelData.BlockLevelPart("hill", Vector2.zero),
        new WorldModel.BlockLevelData.BlockLevelPart("hill", new Vector2(5, 10))
      }))
    );
    level.finished.subscribe(results.Add);
    return level;
  }

  static UnityOption some<UnityOption, A>(A value) where UnityOption : new() {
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

  static void onGround(BaseCarWithWheels car) {
    foreach (var wheel in new[] { car.leftWheel, car.rightWheel })
      EngineLoop.send(wheel.gameObject, "OnCollisionStay2D", new Collision2D(thing("street"), Vector2.zero));
  }

  static void touch(BaseCar car, Collider2D c) => EngineLoop.send(car.body.gameObject, "OnTriggerEnter2D", c);

  [Fact]
  public void aLevelIsStitchedFromItsBlocksAndDrivenWithTheStandardUIThroughCoinsStarsAndPauseToItsFinish() {
    var ui = Prefabs.asset<StandardPlayUI>();
    set(ui, "tiltPrefab", some<DualButtonOption, DualButtonModule>(Prefabs.asset<DualButtonModule>()));
    var level = play(ui, Prefabs.asset<Car>());
    var car = level.car;
    var blocks = Object.FindObjectsOfType<LevelBlockBinding>().OrderBy(b => b.transform.position.x).ToArray();
    Assert.Equal(new Vector3(15, 12), blocks[1].startPos.position);
    Assert.Equal(new Vector2(1, 1), (Vector2) car.transform.position);
    EngineLoop.frame();

    var hud = Object.FindObjectsOfType<StandardPlayUI>().Single(u => u != ui);
    down(hud.goZone);
    EngineLoop.frames(3);
    Assert.Equal(BaseCar.DriveMode.AccelerateForward, level.playUIInit.carInput.driveMode);
    Assert.True(car.body.velocity.x > 0);
    up(hud.goZone);
    var tilt = hud.GetComponentInChildren<DualButtonModule>();
    down(tilt.leftImage);
    EngineLoop.frames(3);
    Assert.True(car.body.angularVelocity > 0);
    up(tilt.leftImage);

    var coin = thing("coin");
    touch(car, coin);
    touch(car, new GameObject("star").AddComponent<AchievementStar>().gameObject.AddComponent<BoxCollider2D>());
    Assert.False(coin.gameObject.activeSelf);
    Assert.Equal(1, level.achievementStars.value);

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
    var body = level.car.body.transform;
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
    fast.maxSpeed = 60;
    set(ui, "turboParameters", new CarSpeedParameters(fast));
    set(ui, "turboDuration", 1f);
    set(ui, "turboCooldown", 3f);
    set(ui, "turboSound", null);
    var exhaust = Prefabs.scene<RCTurboParticles>("exhaust", car.transform);
    set(exhaust, "particles", new[] { exhaust.gameObject.AddComponent<ParticleSystem>() });
    var rival = Prefabs.scene<CarAutoPlay>();
    rival.car = Prefabs.scene<Car>("rival");
    EngineLoop.frame();
    var level = play(ui, car);
    var hud = Object.FindObjectsOfType<RCPlayUI>().Single(u => u != ui);
    var flame = level.car.GetComponentInChildren<ParticleSystem>();
    Assert.False(flame.emission.enabled);

    click(get<Component>(hud, "turbo"));
    Assert.Equal(60, level.car.maxSpeed);
    Assert.True(flame.emission.enabled);
    EngineLoop.runFor(1.1f);
    Assert.Equal(20, level.car.maxSpeed);
    Assert.False(flame.emission.enabled);
    click(get<Component>(hud, "turbo"));
    Assert.Equal(20, level.car.maxSpeed);
    EngineLoop.runFor(2);
    Assert.Equal(1, get<Image>(hud, "turboImage").fillAmount);
    click(get<Component>(hud, "turbo"));
    Assert.Equal(60, level.car.maxSpeed);

    touch(rival.car, thing("Finish"));
    touch(level.car, thing("Finish"));
    EngineLoop.runFor(0.6f);
    Assert.Equal(2u, results.Single().finishPlaceOpt.get.place);
  }

  [Fact]
  public void theStandardUIsBackButtonReversesWhileGoIsOnItsHealthBarShowsTheHpAndABannerLiftsIt() {
    var ui = Prefabs.asset<StandardPlayUI>();
    var back = Prefabs.scene<BackButtonBinding>("back", ui.transform);
    back.backButton.buttonPressed = logged("pressed");
    back.backButton.buttonReleased = logged("released");
    set(ui, "backButtonOpt", some<BackButtonBindingOption, BackButtonBinding>(back));
    set(ui, "healthBar", some<HealthBarBindingOption, HealthBarBinding>(Prefabs.scene<HealthBarBinding>("hp", ui.transform)));
    var level = play(ui, Prefabs.asset<Car>(), world => set(world, "_playerStartingHp", some<UnityOptionInt, int>(3)));
    var hud = Object.FindObjectsOfType<StandardPlayUI>().Single(u => u != ui);
    var bar = get<BlockBar>(hud.GetComponentInChildren<HealthBarBinding>(), "bar");
    Func<int> hp = () => get<List<Image>>(bar, "blocks").Count(b => b.sprite == get<Sprite>(bar, "activeSprite"));
    Assert.Equal(3, hp());
    level.car.healthOpt.get.value = 1;
    Assert.Equal(1, hp());

    var button = hud.GetComponentInChildren<BackButtonBinding>().backButton.button.transform;
    down(button);
    EngineLoop.frames(3);
    Assert.True(level.car.body.velocity.x < 0);
    up(button);
    level.setControlsActive(false, true, true);
    Assert.False(hud.goButtonImage.enabled);
    Assert.False(bar.gameObject.activeInHierarchy);
    down(button);
    Assert.Equal(new[] { "pressed", "released" }, log);

    banner.value = true;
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
    var hud = Object.FindObjectsOfType<SkateboardPlayUI>().Single(u => u != ui);
    var jump = get<Component>(hud, "jumpButton");
    EngineLoop.frame();
    onGround(board);
    down(jump);
    up(jump);
    Assert.Equal(30, board.body.velocity.y);
    down(jump);
    up(jump);
    Assert.Equal(30, board.body.velocity.y);
    EngineLoop.runFor(1, 0.02f);
    down(jump);
    up(jump);
    Assert.Equal(30, board.body.velocity.y);
    onGround(board);
    EngineLoop.frame(0.02f);
    down(jump);
    Assert.Equal(60, board.body.velocity.y);

    var boost = get<Component>(hud, "invulnerabilityButton");
    var collectibles = level.getCollectable(PlayScreen.Collectible.AMMO);
    collectibles.value = 4;
    down(boost);
    up(boost);
    Assert.Equal(20, board.maxSpeed);
    collectibles.value = 7;
    Assert.Equal(5, get<BlockBar>(hud, "collectiblesBar").activeActions);
    Assert.Equal(get<Color>(hud, "activeInvulnerabilityColor"), get<Image>(hud, "invulnerabilityButtonImage").color);
    down(boost);
    up(boost);
    Assert.Equal(0u, collectibles.value);
    Assert.Equal(60, board.maxSpeed);
    EngineLoop.runFor(5.1f);
    Assert.Equal(20, board.maxSpeed);
  }
}

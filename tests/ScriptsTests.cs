using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets;
using Assets.Code;
using Assets.Code.Cars;
using Assets.Code.Init;
using Assets.Code.Screens;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Sounds;
using Assets.Code.Spine;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.MiniScripts;
using Assets.MiniScripts.BikerSpriteChange;
using Assets.MiniScripts.CodeEvents;
using Assets.MiniScripts.CodeEventsGO;
using Assets.MiniScripts.MadMax;
using Assets.MiniScripts.MagicForfest;
using Assets.MiniScripts.PlayerCarEffects;
using Assets.MiniScripts.Util;
using Assets.modules.code_events.Events;
using Assets.modules.code_events.Triggers;
using Assets.modules.code_events_fkr.events;
using Assets.modules.code_events_fkr.Triggers;
using Assets.Textures.Props.Prehistoric.miniScripts;
using Assets.Textures.Props.Zombie_Race.miniScripts;
using Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager;
using Code.Cars.events;
using Code.Extensions;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.ObroVia.unity_serialization;
using InControl;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class ScriptsTests : EngineTest {
  readonly List<string> log = new List<string>();

  class Logged : CodeEvent {
    public List<string> log;
    public override void onEvent() => log.Add(name);
  }

  class LoggedOther : CodeEventGameObject {
    public List<string> log;
    public override void onEvent(GameObject go) => log.Add(name + " " + go.name);
  }

  CodeEvent[] code(string label) {
    var e = add<Logged>(label);
    e.log = log;
    return new CodeEvent[] { e };
  }

  UnityEvent ev(string label) {
    var e = new UnityEvent();
    e.AddListener(() => log.Add(label));
    return e;
  }

  /// <summary>Adds a component with its serialized fields set before it wakes, as a scene loads it. An object[][] value
  /// fills an array of the field's element type, each item given as field/value pairs.</summary>
  static T make<T>(GameObject go, params object[] fields) where T : Component {
    go.SetActive(false);
    var c = go.AddComponent<T>();
    for (var i = 0; i < fields.Length; i += 2) put(c, (string) fields[i], fields[i + 1]);
    go.SetActive(true);
    return c;
  }

  static T make<T>(string name, params object[] fields) where T : Component => make<T>(new GameObject(name), fields);

  static void put(object target, string field, object value) {
    var items = value as object[][];
    if (items != null) {
      var type = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .FieldType.GetElementType();
      var array = Array.CreateInstance(type, items.Length);
      for (var i = 0; i < items.Length; i++) {
        var item = Activator.CreateInstance(type, true);
        for (var j = 0; j < items[i].Length; j += 2) set(item, (string) items[i][j], items[i][j + 1]);
        array.SetValue(item, i);
      }
      value = array;
    }
    set(target, field, value);
  }

  public override void Dispose() {
    CarsTests.playScreen.value = F.none<PlayScreen.Init.LevelInit>();
    base.Dispose();
  }

  /// <summary>A level started on the play screen with the standard play UI, the player's car made from <paramref name="car"/>.</summary>
  static PlayScreen.Init.LevelInit playing(BaseCar car = null, Action<WorldBinding> setup = null) =>
    PlayTests.play(Prefabs.asset<StandardPlayUI>(), car ?? Prefabs.asset<Car>(), setup);

  static Collider2D body(string name, int layer) {
    var c = new GameObject(name, typeof(Rigidbody2D)).AddComponent<BoxCollider2D>();
    c.gameObject.layer = layer;
    return c;
  }

  static O some<O>(O option, object value) {
    set(option, "_isSome", true);
    set(option, "_value", value);
    return option;
  }

  static LayerMask mask(SRLayers.Layer layer) => layer.mask;
  static void enter(Component c, Collider2D other) => EngineLoop.send(c.gameObject, "OnTriggerEnter2D", other);
  static void exit(Component c, Collider2D other) => EngineLoop.send(c.gameObject, "OnTriggerExit2D", other);
  static void hit(Component c, Collider2D other) => EngineLoop.send(c.gameObject, "OnCollisionEnter2D", new Collision2D(other, Vector2.zero));
  static Sprite sprite() => Sprite.Create(new Texture2D(100, 200), new Rect(0, 0, 100, 200), new Vector2(0.5f, 0.5f));
  static int count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

  [Fact]
  public void ownScriptsMoveBodiesAndHoldThemToTheirLimitsEachFixedStep() {
    var mover = make<Body2DMove>("mover", "movement", new Vector2(3, 0), "rotationSpeed", 90f);
    var pushed = make<ContinuousForceWithLimit>("pushed", "movement", new Vector2(10, 0), "speedLimit", 0.9f);
    var falling = make<RigidBody2DMove>("falling", "move", new Vector2(0, -100), "limitVelocity", true, "velocity", new Vector2(5, -2));
    var capped = make<RigidBody2DLimitVelocity>(new GameObject("capped", typeof(Rigidbody2D)), "velocityLimit", new Vector2(3, 20));
    capped.GetComponent<Rigidbody2D>().velocity = new Vector2(10, 10);

    EngineLoop.frames(10, 0.02f);

    Assert.Equal(3 * Time.fixedTime, mover.transform.position.x, 3);
    Assert.Equal(90 * Time.fixedTime, mover.GetComponent<Rigidbody2D>().rotation, 2);
    Assert.Equal(1, pushed.GetComponent<Rigidbody2D>().velocity.x, 3);
    Assert.Equal(new Vector2(0, -2), falling.GetComponent<Rigidbody2D>().velocity);
    Assert.Equal(new Vector2(3, 10), capped.GetComponent<Rigidbody2D>().velocity);
  }

  [Fact]
  public void bodiesArePushedWhenEnabledWhenHitByTheirLayerAndByACodeEvent() {
    var rock = make<RandomForceOnEnable>(new GameObject("rock", typeof(Rigidbody2D)),
      "movementFrom", new Vector2(2, 3), "movementTo", new Vector2(2, 3));
    var still = add<Rigidbody2D>("still");
    make<Rigidbody2DChangeVelocity>("starter", "bodies", new[] { still }, "velocity", new Vector2(0, 7));
    var zombie = make<RandomForceOnCollision>(new GameObject("zombie", typeof(Rigidbody2D)), "layerMask", mask(SRLayers.Body),
      "inheritVelocity", true, "velocityMultiplierY", 0.5f, "movementFrom", Vector2.one, "movementTo", Vector2.one);
    var car = body("car", SRLayers.Body);
    car.attachedRigidbody.velocity = new Vector2(4, 4);

    hit(zombie, body("ground", SRLayers.Terrain));
    hit(zombie, car);
    var spin = make<RotateRigidBody2D>("spin", "body", zombie.GetComponent<Rigidbody2D>(), "rotation", 2f, "mode", ForceMode2D.Impulse);
    enter(make<UnityEventOnTrigger>("trigger", "codeEvents", new CodeEvent[] { spin }), car);

    Assert.Equal(new Vector2(2, 3), rock.GetComponent<Rigidbody2D>().velocity);
    Assert.Equal(new Vector2(0, 7), still.velocity);
    Assert.Equal(new Vector2(5, 3), zombie.GetComponent<Rigidbody2D>().velocity);
    Assert.True(zombie.GetComponent<Rigidbody2D>().angularVelocity > 0);
  }

  [Fact]
  public void theDragonPrototypeFliesOnTheArrowKeysAndFiresItsBulletEveryDelay() {
    var dragon = new GameObject("dragon", typeof(Rigidbody2D));
    var muzzle = new GameObject("muzzle", typeof(ParticleSystem)).AddComponent<DragonCarPrototypeBindings>();
    muzzle.prefireParticles = muzzle.GetComponent<ParticleSystem>();
    muzzle.transform.SetParent(dragon.transform);
    make<DragonCarPrototype>(dragon, "carBody", dragon.GetComponent<Rigidbody2D>(), "forceVertical", 2f, "forceRight", 5f,
      "bullets", new[] { new GameObject("bullet") }, "bulletShootDelay", 0.5f);

    Input.press(KeyCode.DownArrow);
    EngineLoop.runFor(1.2f, 0.02f);

    Assert.Equal(new Vector2(5, -2), dragon.GetComponent<Rigidbody2D>().velocity);
    Assert.Equal(3, count("bullet(Clone)"));
    Assert.True(muzzle.prefireParticles.isPlaying);
  }

  [Fact]
  public void eventsFireWhenABodyEntersLeavesOrStopsTouchingAndWhenTheObjectGoes() {
    var car = body("car", SRLayers.Body);
    var rock = body("rock", SRLayers.Terrain);
    var other = add<LoggedOther>("other");
    other.log = log;
    var onEnter = make<UnityEventOnTrigger>("gate", "codeEvents", code("gate code"),
      "codeEventCollision", new CodeEventGameObject[] { other }, "unityEvent", ev("gate"));
    var onExit = make<UnityEventOnTriggerExitLayer>("pit", "layerMask", mask(SRLayers.Terrain), "onlyOnce", false, "unityEvent", ev("rock left"));
    var onParting = make<UnityEventOnCollisionExit>("bump", "layerMask", mask(SRLayers.Body), "unityEvent", ev("parted"));
    var onDestroy = make<UnityEventOnDestroy>("balloon", "codeEvents", code("popped"));

    enter(onEnter, rock);
    enter(onEnter, car);
    enter(onEnter, car);
    exit(onExit, car);
    exit(onExit, rock);
    exit(onExit, rock);
    EngineLoop.send(onParting.gameObject, "OnCollisionExit2D", new Collision2D(car, Vector2.zero));
    Object.Destroy(onDestroy.gameObject);
    EngineLoop.frame();

    Assert.Equal(new[] { "gate code", "other car", "gate", "rock left", "rock left", "parted", "popped" }, log);
  }

  [Fact]
  public void theExitEventWaitsUntilTheLastBodyColliderHasLeft() {
    var zone = make<UnityEventOnTriggerEnterExit>("zone", "onEnterUnityEvent", ev("in"), "onExitUnityEvent", ev("out"));
    var chassis = body("car", SRLayers.Body);
    var cabin = chassis.gameObject.AddComponent<CircleCollider2D>();

    enter(zone, chassis);
    enter(zone, cabin);
    exit(zone, chassis);
    Assert.Equal(new[] { "in" }, log);
    exit(zone, cabin);
    enter(zone, chassis);
    exit(zone, chassis);
    Assert.Equal(new[] { "in", "out" }, log);
  }

  [Fact]
  public void toggleCounterAndReferenceEventsRunTheirCodeEvents() {
    make<ReferenceEvent>("ref 7", "ID", 7, "codeEvent", code("seven"));
    make<ReferenceEvent>("ref 8", "ID", 8, "codeEvent", code("eight"));
    var callSeven = make<DoReferenceEvent>("call 7", "ID", 7);
    var toggle = make<ToggleEvent>("toggle", "first", code("first").Append(callSeven).ToArray(), "second", code("second"));
    var counter = make<NumericEvent>("counter", "startingNumber", 1,
      "onNumberEvents", new[] { new object[] { "number", 3, "codeEvents", code("three") } });

    toggle.DoToggleEvent();
    toggle.DoToggleEvent();
    toggle.DoToggleEvent();
    counter.changeNumber(2);
    counter.addNumber(1);

    Assert.Equal(new[] { "first", "seven", "second", "first", "seven", "three" }, log);
  }

  [Fact]
  public void triggersSwitchObjectsAndBehavioursOnAndOffAndColliderPairsIgnoreEachOther() {
    var car = body("car", SRLayers.Body);
    var rock = body("rock", SRLayers.Terrain);
    var door = new GameObject("door");
    var hideDoor = make<DisableEnableGOOnTrigger>("hide door", "go", door);
    var lamp = add<Light>("lamp");
    var lampOff = make<DisableEnableBehaviourOnTrigger>("lamp off", "behaviour", lamp);
    var sleeper = add<ToggleEvent>("sleeper");
    sleeper.enabled = false;
    var wake = make<EnableOnTrigger>("wake", "behaviour", sleeper);
    var cut = add<TurnOffCollidingObjectCollider>("cut");
    var gate = make<UnityEventOnTrigger>("gate", "unityEvent", new UnityEvent(), "codeEventCollision", new CodeEventGameObject[] { cut });
    make<IgnoreCollision>("ignore", "colliders", new[] { new object[] { "collider1", car, "collider2", rock, "ignore", true } });

    enter(hideDoor, rock);
    Assert.True(door.activeSelf);
    enter(hideDoor, body("wheel", SRLayers.Wheel));
    enter(lampOff, car);
    enter(wake, car);
    Assert.False(door.activeSelf);
    Assert.False(lamp.enabled);
    Assert.True(sleeper.enabled);
    sleeper.enabled = false;
    enter(wake, car);
    Assert.False(sleeper.enabled);
    EngineLoop.runFor(1.1f);
    enter(wake, car);
    Assert.True(sleeper.enabled);
    Assert.True(Physics2D.GetIgnoreCollision(car, rock));
    enter(gate, car);
    Assert.False(car.enabled);
  }

  [Fact]
  public void thingsBreakOnContactIntoParticlesAShoveAndAPieceOfTheSameMaterialOrDestroyWhatHitsThem() {
    var dust = make<PooledParticles>(new GameObject("dust", typeof(ParticleSystem)));
    var crate = make<DestroyOnCollision>(new GameObject("crate", typeof(SpriteRenderer)), "particlesPrefab", dust,
      "instantiatePrefabOnDestoy", new GameObject("piece", typeof(SpriteRenderer)), "delay", 0.5f,
      "explosionStrength", 15f, "explosionDistance", 3f);
    var material = crate.GetComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
    var barrel = body("barrel", SRLayers.Default);
    barrel.transform.position = new Vector3(2, 0);
    var ground = add<BoxCollider2D>("ground");
    ground.gameObject.layer = SRLayers.Terrain;
    ground.transform.position = new Vector3(0, -10);
    var grinder = make<DestroyCollidingObjects>("grinder", "layerMask", mask(SRLayers.Body));
    var car = body("car", SRLayers.Body);

    hit(crate, car);
    hit(crate, ground);
    hit(grinder, barrel);
    hit(grinder, car);
    EngineLoop.runFor(0.4f);
    Assert.True(crate);
    Assert.False(car);
    EngineLoop.runFor(0.2f);

    Assert.False(crate);
    Assert.Equal(0.5f, barrel.attachedRigidbody.velocity.x, 3);
    Assert.Same(material, Object.FindObjectsOfType<SpriteRenderer>().Single(r => r.name == "piece(Clone)").sharedMaterial);
    Assert.True(Object.FindObjectsOfType<ParticleSystem>().Single(p => p.name == "dust(Clone)").isPlaying);
  }

  [Fact]
  public void theZombieRacePlayerLosesAndGainsHpOnContactWithASharedCooldownAndDiesAtZero() {
    ChangingHealth.savedTime = 0;
    make<Health>("player", "hp", 2, "eventOnHpLoss", ev("ouch"), "eventToDie", ev("dead"));
    make<OnHealthEvent>("last hp", "hp", 1, "evt", ev("last hp"));
    var spikes = make<ChangingHealth>("spikes", "layerMask", mask(SRLayers.Body), "hpToChange", -1, "Delay", 0.5f);
    var medkit = make<ChangingHealthTrigger>("medkit", "hpToChange", 5);
    var car = body("car", SRLayers.Body);

    hit(spikes, car);
    hit(spikes, car);
    enter(medkit, car);
    EngineLoop.frame(0.02f);
    Assert.Equal(1, HealthManager.cur.health);
    EngineLoop.runFor(0.6f, 0.02f);
    enter(medkit, car);
    EngineLoop.frame(0.02f);
    Assert.Equal(2, HealthManager.cur.health);
    EngineLoop.runFor(0.6f, 0.02f);
    hit(spikes, body("wheel", SRLayers.Wheel));
    hit(spikes, car);
    EngineLoop.runFor(0.6f, 0.02f);
    hit(spikes, car);
    EngineLoop.frames(2, 0.02f);

    Assert.Equal(new[] { "ouch", "last hp", "ouch", "last hp", "ouch", "dead" }, log);
  }

  [Fact]
  public void aMonsterTakesOneHitPerDelayFromTaggedBodiesShowsItOnItsBarAndDiesOnce() {
    var pip = add<SpriteRenderer>("pip");
    var monster = new GameObject("monster");
    var health = make<MonsterHealth>(monster, "startingHp", 3, "layerMask", mask(SRLayers.Body), "alsoUseTags", true,
      "tagMask", "Player", "delayBeetwenHits", 0.5f, "onTakeDamage", ev("hurt"), "onDeath", ev("dead"),
      "onDeathEvent", code("death code"), "destroyAfterDeath", true, "destroyAfter", 1f);
    make<MonsterHealthOnHp>(monster, "hp", 1, "onHp", ev("at 1"));
    make<MonsterHealthBarController>(monster, "sprites", new[] { pip }, "onHpDisable", new[] { 2 });
    var car = body("car", SRLayers.Body);
    car.tag = "Player";
    EngineLoop.frame(0.02f);

    hit(health, body("bot", SRLayers.Body));
    hit(health, car);
    hit(health, car);
    EngineLoop.frame(0.02f);
    Assert.False(pip.enabled);
    EngineLoop.runFor(0.6f, 0.02f);
    enter(health, car);
    EngineLoop.runFor(0.6f, 0.02f);
    hit(health, car);
    EngineLoop.runFor(0.6f, 0.02f);
    hit(health, car);
    Assert.True(monster);
    EngineLoop.runFor(0.5f, 0.02f);

    Assert.False(monster);
    Assert.Equal(new[] { "hurt", "at 1", "hurt", "dead", "death code" }, log);
  }

  [Fact]
  public void codeEventsDamageAnObjectFiringItsThresholdEventsAndScalingItsHealthBar() {
    var bar = new GameObject("bar").transform;
    var boss = make<ObjectHealthManager>(new GameObject("boss", typeof(BoxCollider2D)) { layer = SRLayers.Body }, "maxHp", 4,
      "healthBar", some(new UnityOptionTransform(), bar), "onHit", code("hit"), "onDeath", code("dead"),
      "atHealthEvents", new[] { new object[] { "evt", code("half"), "atHealth", 2, "onlyOnce", true } });
    var sword = make<UnityEventOnTrigger>("sword", "unityEvent", new UnityEvent(), "onlyOnce", false,
      "codeEventCollision", new CodeEventGameObject[] { make<DealDamageObjectHealthManager>("deal 2", "damageToDeal", 2) });
    EngineLoop.frame();

    var minionBar = new GameObject("minion bar").transform;
    var minion = make<ObjectHealthManager>(new GameObject("minion", typeof(BoxCollider2D)) { layer = SRLayers.Body }, "maxHp", 8,
      "healthBar", some(new UnityOptionTransform(), minionBar), "atHealthEvents", new object[0][]);
    EngineLoop.frame();

    enter(sword, boss.GetComponent<Collider2D>());
    Assert.Equal(0.5f, bar.localScale.x);
    enter(sword, minion.GetComponent<Collider2D>());
    Assert.Equal(0.75f, minionBar.localScale.x);
    enter(sword, boss.GetComponent<Collider2D>());

    Assert.Equal(0, bar.localScale.x);
    Assert.Equal(new[] { "half", "hit", "dead" }, log);
  }

  [Fact]
  public void particlesInsideATriggerAreRecolouredRetimedAndPulledAndStartColourFadesOverTheDuration() {
    var sparks = new GameObject("sparks", typeof(ParticleSystem));
    var target = new GameObject("target").transform;
    target.localPosition = new Vector3(10, 0);
    make<OnParticleTriggerChangeColor>(sparks, "color", Color.red);
    make<OnParticleTriggerChangeLifetime>(sparks, "remainingLifetime", 0.1f);
    make<OnParticleTriggerMoveTo>(sparks, "moveTo", target, "speed", 60f);
    var system = sparks.GetComponent<ParticleSystem>();
    system.SetTriggerParticles(ParticleSystemTriggerEventType.Inside,
      new List<ParticleSystem.Particle> { new ParticleSystem.Particle { remainingLifetime = 5 } });
    var smoke = make<ChangeParticleStartColorOverTime>(new GameObject("smoke", typeof(ParticleSystem)));

    EngineLoop.frame(0.05f);
    EngineLoop.send(sparks, "OnParticleTrigger");
    EngineLoop.runFor(2.45f, 0.05f);

    var particles = new List<ParticleSystem.Particle>();
    system.GetTriggerParticles(ParticleSystemTriggerEventType.Inside, particles);
    Assert.Equal((Color32) Color.red, particles[0].startColor);
    Assert.Equal(0.1f, particles[0].remainingLifetime);
    Assert.Equal(new Vector3(3, 0), particles[0].position);
    Assert.Equal(0.5f, smoke.GetComponent<ParticleSystem>().main.startColor.color.a, 2);
  }

  [Fact]
  public void colourLightFogAndCutoffTweensReachTheirTargetsAndGoBack() {
    RenderSettings.fogDensity = 0.1f;
    var sprite = make<TweenColor>("sprite", "color", Color.red);
    var light = make<TweenLightIntensity>("light", "intensity", 3f);
    var fog = make<TweenFogDensity>("fog", "density", 0.5f);
    var fogColor = make<EditFogColor>("fog colour", "color", Color.blue);
    var leaf = add<SpriteRenderer>("leaf");
    leaf.sharedMaterial = new Material(Shader.Find("Sprites/Cutout"));
    var cutoff = make<TweenAlphaCutoff>("cutoff", "spriteRenderer", leaf, "tweenFrom", 0f, "tweenTo", 0.8f);
    EngineLoop.frame();

    sprite.StartColorTween(1);
    light.StartTween(1);
    fog.StartTween(1);
    cutoff.StartTween(1);
    enter(fogColor, body("car", SRLayers.Body));
    EngineLoop.runFor(0.5f);
    Assert.Equal(0.5f, sprite.GetComponent<SpriteRenderer>().color.g, 1);
    EngineLoop.runFor(0.6f);
    Assert.Equal(Color.red, sprite.GetComponent<SpriteRenderer>().color);
    Assert.Equal(3, light.GetComponent<Light>().intensity);
    Assert.Equal(0.5f, RenderSettings.fogDensity);
    Assert.Equal(0.8f, leaf.material.GetFloat("_Cutoff"));
    Assert.Equal(Color.blue, RenderSettings.fogColor);

    sprite.StartReverseColorTween(1);
    light.StartReverseTween(1);
    fog.StartReverseTween(1);
    EngineLoop.runFor(1.1f);
    Assert.Equal(Color.white, sprite.GetComponent<SpriteRenderer>().color);
    Assert.Equal(1, light.GetComponent<Light>().intensity);
    Assert.Equal(0.1f, RenderSettings.fogDensity);
  }

  [Fact]
  public void decorationsFlipThroughSpritesPickMatchingRandomSpritesFlipAndSpin() {
    var frames = new[] { sprite(), sprite(), sprite() };
    var flipbook = make<AnimateSprites>("flipbook", "sprites", frames, "seconds", 0.1f).GetComponent<SpriteRenderer>();
    var shirts = new[] { sprite(), sprite(), sprite() };
    var trousers = new[] { sprite(), sprite(), sprite() };
    var shirt = add<SpriteRenderer>("shirt");
    var trouser = add<SpriteRenderer>("trousers");
    make<RandomSpriteMultiple>("outfit", "spritePacks", new[] {
      new RandomSpriteMultiple.SpritePack { spriteRenderer = shirt, spriteToAssign = shirts },
      new RandomSpriteMultiple.SpritePack { spriteRenderer = trouser, spriteToAssign = trousers }
    });
    var flipped = make<ToggleAnimation>("tree", "percentage", 1f, "randomFlipType", ToggleAnimation.FlipType.FlipX);
    var spinner = make<RandomRotateAnimation>("spinner", "startRotation", new Vector3(0, 0, 90), "endRotation", new Vector3(0, 0, 90));

    var shown = new List<Sprite>();
    for (var i = 0; i < 4; i++) {
      EngineLoop.runFor(i == 0 ? 0.13f : 0.12f, 0.02f);
      shown.Add(flipbook.sprite);
    }

    Assert.Equal(new[] { frames[0], frames[1], frames[2], frames[0] }, shown);
    Assert.NotNull(shirt.sprite);
    Assert.Equal(Array.IndexOf(shirts, shirt.sprite), Array.IndexOf(trousers, trouser.sprite));
    Assert.Equal(180, flipped.transform.eulerAngles.y, 2);
    Assert.Equal(90 * Time.time, spinner.transform.eulerAngles.z, 1);
  }

  [Fact]
  public void spineDecorationsPickRandomDataSkinSpeedAndAnimationAndTintTheirSlots() {
    var data = new SkeletonData();
    data.slots.Add(new SlotData(0, "hat") { attachmentName = "hat" });
    data.skins.Add(new Skin("default"));
    var red = new Skin("red");
    red.AddAttachment(0, "hat", new RegionAttachment("red hat"));
    data.skins.Add(red);
    var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
    asset.skeletonData = data;
    var bush = make<RandomSkeletonData>("bush", "dataAsset", new[] { asset });
    var zombie = make<SkeletonAnimation>("zombie", "skeletonDataAsset", asset);
    make<SpineRandomSkin>(zombie.gameObject);
    make<SpineRandomTimeScale>(zombie.gameObject, "random", new Vector2(1.5f, 1.5f));
    make<SpineChangeAnimationOnEnable>(zombie.gameObject, "animationNames", new[] { "walk" });
    make<SpineSlotColor>(zombie.gameObject, "targetSlot", "hat", "color", Color.red);

    EngineLoop.frames(2);

    Assert.Same(asset, bush.GetComponent<SkeletonAnimation>().skeletonDataAsset);
    var hat = zombie.skeleton.FindSlot("hat");
    Assert.Equal("red hat", hat.Attachment.Name);
    Assert.Equal(new[] { 1f, 0, 0 }, new[] { hat.R, hat.G, hat.B });
    Assert.Equal(1.5f, zombie.timeScale);
    Assert.Equal("walk", zombie.AnimationName);
  }

  [Fact]
  public void aSkeletonAnimatesOnlyWhileItsRendererDraws() {
    var cloud = add<SkeletonAnimation>("cloud");
    cloud.gameObject.AddComponent<SpineAnimateOnlyVisible>();
    EngineLoop.frames(3);
    Assert.True(cloud.enabled);
    cloud.GetComponent<MeshRenderer>().enabled = false;
    EngineLoop.frames(2);
    Assert.False(cloud.enabled);
  }

  [Fact]
  public void decorationsMoveAlongTheirPathOrTowardsATargetAndSpawnCopiesOnArrivalOrTaggedContact() {
    var perch = new GameObject("perch").transform;
    perch.position = new Vector3(1, 0);
    var nest = new GameObject("nest").transform;
    nest.position = new Vector3(1, 1);
    var egg = new GameObject("egg");
    new GameObject("shell", typeof(SpriteRenderer)).transform.SetParent(egg.transform);
    var bird = new GameObject("bird", typeof(SpriteRenderer));
    bird.GetComponent<SpriteRenderer>().sprite = sprite();
    var layEgg = make<SpawnInheriteSprite>(bird, "toSpawn", egg, "inObject", true);
    make<MovePathAnimation>(bird, "Path", new[] { perch, nest }, "loop", false, "onComplete", ev("landed"),
      "onCompleteCodeEvents", new CodeEvent[] { layEgg });
    var target = new GameObject("target").transform;
    target.position = new Vector3(5, 0);
    var ball = make<MoveTowardsAnimation>("ball", "moveTo", target, "bounds", 0.1f, "speed", 10f, "accelaration", 1f,
      "afterReached", ev("arrived"));
    var slowing = make<MoveTowardsAnimation>("slowing ball", "moveTo", target, "bounds", 0.1f, "useDeceleration", true,
      "startingSpeed", 20f, "deceleration", 0.1f, "minimumSpeed", 10f);
    var spawner = make<OnTriggerTagSpawn>("spawner", "tagMask", "Player", "objectToSpawn", new[] { egg }, "onCollidingObject", true);
    var car = body("car", SRLayers.Body);

    EngineLoop.runFor(1);
    enter(spawner, body("bot", SRLayers.Body));
    car.tag = "Player";
    enter(spawner, car);
    enter(spawner, car);

    Assert.Equal(nest.position, bird.transform.position);
    Assert.InRange(ball.transform.position.x, 4.9f, 5);
    Assert.InRange(slowing.transform.position.x, 4.9f, 5);
    Assert.Equal(new[] { "arrived", "landed" }, log);
    var eggs = Object.FindObjectsOfType<Transform>().Where(t => t.name == "egg(Clone)").ToList();
    Assert.Equal(new[] { bird.transform, car.transform }, eggs.Select(e => e.parent));
    Assert.Same(bird.GetComponent<SpriteRenderer>().sprite, eggs[0].GetComponentInChildren<SpriteRenderer>().sprite);
  }

  [Fact]
  public void aBikerTakesItsBodyPartsAndJointOffsetsFromItsSkinAndSwapsASpriteOnAnimationEvents() {
    var biker = new GameObject("biker");
    biker.SetActive(false);
    var swap = biker.AddComponent<SwapBikerSprites>();
    var parts = new[] { "head", "body", "upperArm", "lowerArm", "upperLeg", "lowerLeg" }.Select(p => {
      var r = new GameObject(p).AddComponent<SpriteRenderer>();
      r.sprite = sprite();
      r.transform.SetParent(biker.transform);
      set(swap, p + "Sprite", r);
      return r;
    }).ToArray();
    var lowerLeg = parts[5].sprite;
    var skin = new GameObject("skin").AddComponent<BikerSpriteBindings>();
    skin.transform.SetParent(biker.transform);
    skin.headSprite = sprite();
    skin.bodySprite = sprite();
    skin.useBikerOffset = true;
    skin.offSet = new BikerSpriteBindings.BikerOffSet { Arm = new Vector2(1, 0), Leg = new Vector2(0, 1) };
    var arm = parts[2].gameObject.AddComponent<BikerArmJointBinding>().gameObject.AddComponent<HingeJoint2D>();
    arm.connectedAnchor = Vector2.one;
    var leg = parts[4].gameObject.AddComponent<BikerLegJointBinding>().gameObject.AddComponent<HingeJoint2D>();
    var scream = parts[0].gameObject.AddComponent<BikerSpriteSwapAnimation>();
    var screaming = sprite();
    set(scream, "spriteToChange", screaming);
    biker.SetActive(true);
    EngineLoop.frame();

    Assert.Same(skin.headSprite, parts[0].sprite);
    Assert.Same(skin.bodySprite, parts[1].sprite);
    Assert.Same(lowerLeg, parts[5].sprite);
    Assert.Equal(new Vector2(2, 1), arm.connectedAnchor);
    Assert.Equal(new Vector2(0, 1), leg.connectedAnchor);
    scream.SwapToNewSprite();
    Assert.Same(screaming, parts[0].sprite);
    scream.SwapBack();
    Assert.Same(skin.headSprite, parts[0].sprite);
  }

  [Fact]
  public void ponyPartsGetTwoColoursAndOneMaterialOfTheChosenKindPerTexture() {
    var texture = new Texture2D(4, 4);
    var page = new AtlasPage { rendererObject = new Material(Shader.Find("Spine/Skeleton")) { mainTexture = texture } };
    var region = new AtlasRegion { name = "mane", page = page, width = 10, height = 10, u2 = 1, v2 = 1 };
    var data = new SkeletonData();
    data.slots.Add(new SlotData(0, "mane") { attachmentName = "mane" });
    data.defaultSkin = new Skin("default");
    data.defaultSkin.AddAttachment(0, "mane", new RegionAttachment("mane") { RendererObject = region });
    var twoColours = new Material(Shader.Find("Spine/Skeleton Tint Black"));
    var atlas = ScriptableObject.CreateInstance<AtlasAsset>();
    atlas.atlas = new Atlas(new List<AtlasPage> { page }, new List<AtlasRegion> { region });

    var slot = new Skeleton(data).FindSlot("mane");
    slot.Set2Colors(new Color(1, 0.5f, 0.25f), new Color(0.2f, 0.4f, 0.6f));
    SpineAttachmentMaterial.attachmentUpdateMaterial(slot.attachment, twoColours);
    var icon = make<SpineAtlasRenderer>("icon", "atlasAsset", atlas, "atlasRegion", "mane",
      "color1", new Color(1, 0.5f, 0.25f), "color2", new Color(0.2f, 0.4f, 0.6f));
    icon.setMaterialPrototype(twoColours);

    Assert.Equal(new[] { 1, 0.5f, 0.25f, 0.2f, 0.4f, 0.6f }, new[] { slot.R, slot.G, slot.B, slot.A, slot.u2, slot.v2 });
    var material = (Material) ((AtlasRegion) ((RegionAttachment) slot.attachment).RendererObject).page.rendererObject;
    Assert.Same(twoColours.shader, material.shader);
    Assert.Same(texture, material.mainTexture);
    Assert.Same(material, icon.GetComponent<MeshRenderer>().sharedMaterial);
    var mesh = icon.GetComponent<MeshFilter>().mesh;
    Assert.Equal(new Color(1, 0.5f, 0.25f, 0.2f), mesh.colors[0]);
    Assert.Equal(new Vector2(0.4f, 0.6f), mesh.uv2[3]);

    var sky = new Texture2D(4, 2);
    var wide = new AtlasPage { rendererObject = new Material(Shader.Find("Spine/Skeleton")) { mainTexture = sky } };
    var wideAtlas = ScriptableObject.CreateInstance<AtlasAsset>();
    wideAtlas.atlas = new Atlas(new List<AtlasPage> { wide }, new List<AtlasRegion> { new AtlasRegion { name = "sky", page = wide, u2 = 1, v = 1 } });
    make<SpineAtlasTest>("atlas test", "atlasAsset", wideAtlas, "atlasRegion", "sky");
    Assert.NotSame(sky, ((Material) wide.rendererObject).mainTexture);
  }

  [Fact]
  public void aWindySpriteIsDrawnAsAMeshWeightedFromItsFootAndTheManagerBlowsTheWindIntoItsMaterial() {
    var tuft = sprite();
    var grass = new GameObject("grass");
    grass.SetActive(false);
    set(grass.AddComponent<WindySprite>(), "type", WindySprite.Type.LINEAR);
    set(grass.AddComponent<RandomWindySprite>(), "sprites", new[] { tuft });
    grass.SetActive(true);
    var wind = add<WindySpriteManager>("wind");
    wind.amplitude = 2;

    EngineLoop.frame();

    var mesh = grass.GetComponent<MeshFilter>().mesh;
    Assert.Equal(tuft.vertices.Select(v => v.y > 0), mesh.colors32.Select(c => c.r > 250));
    Assert.All(mesh.colors32.Where(c => c.r < 250), c => Assert.Equal(0, c.r));
    var material = grass.GetComponent<MeshRenderer>().sharedMaterial;
    Assert.Equal("Sprites/Windy", material.shader.name);
    Assert.Equal(2, material.GetFloat("_amplitude"));
  }

  [Fact]
  public void theSpeedometerNeedleFollowsTheAveragedSpeedAndTwitchesNearTheTop() {
    var needle = new GameObject("needle").transform;
    var meter = make<SpeedometerBinding>("speedometer", "arrow", needle, "averageOverFrames", 4);

    meter.targetPercentage = 0.5f;
    EngineLoop.frames(2);
    Assert.Equal(67.5f, needle.localEulerAngles.z, 2);
    EngineLoop.frames(2);
    Assert.Equal(0, needle.localEulerAngles.z, 2);
    meter.targetPercentage = 1;
    EngineLoop.frames(4);
    Assert.InRange(needle.localEulerAngles.z, 220, 225.01f);
  }

  /// <summary>Hover zones along the top (y 100) and bottom (y -100) edges, 100 wide and 20 high.</summary>
  static BorderScrolling borders(List<Image> images) {
    PointerHoverZoneBinding zone(string name, float y) {
      var rect = (RectTransform) new GameObject(name, typeof(RectTransform)).transform;
      rect.position = new Vector3(0, y);
      rect.sizeDelta = new Vector2(100, 20);
      rect.pivot = new Vector2(0, 0.5f);
      images.Add(add<Image>(name + " image"));
      return make<PointerHoverZoneBinding>(name, "image", images.Last(), "hoverZone", rect);
    }
    return make<BorderScrolling>("border", "top", zone("top", 100), "bottom", zone("bottom", -100));
  }

  [Fact]
  public void pointerHoverZonesAtTheEdgesScrollTheWayOfTheZoneAndFadeInTheirImages() {
    var images = new List<Image>();
    var border = borders(images);
    var mouse = RxRef.a(new ScreenPosition(Vector2.zero));
    var init = new BorderScrolling.Init(border, null, mouse);
    var directions = new List<BorderScrolling.Direction>();
    init.direction.subscribe(directions.Add);
    init.changeBordersAlpha();

    EngineLoop.frame();
    Assert.Equal(0, images[0].color.a);
    mouse.value = new ScreenPosition(new Vector2(25, 100));
    EngineLoop.frames(2);
    Assert.Equal(0.75f, images[0].color.a);
    mouse.value = new ScreenPosition(new Vector2(50, -95));
    EngineLoop.frame();

    Assert.Equal(new[] { BorderScrolling.Direction.TOP, BorderScrolling.Direction.TOP, BorderScrolling.Direction.BOTTOM }, directions);
    Assert.Equal(new[] { 0, 0.5f }, images.Select(i => i.color.a));
  }

  [Fact]
  public void triggersAndCollisionsPushWhatTheirFiltersLetThroughOncePerCooldownAndACarPushPausesTheCameraShake() {
    var level = playing();
    EngineLoop.frame(0.02f);
    var car = body("car", SRLayers.Body);
    var wheel = body("wheel", SRLayers.Wheel);
    wheel.transform.SetParent(car.transform);
    var rock = body("rock", SRLayers.Terrain);
    var ball = body("ball", SRLayers.Default);
    ball.tag = "Ball";
    var jump = make<ForceOnTrigger>("jump", "torque", 2f);
    var wind = make<ForceOnTriggerLayer>("wind", "force", new Vector2(5, 0), "layerMask", mask(SRLayers.Terrain));
    var magnet = make<ForceOnTriggerTag>("magnet", "force", new Vector2(0, 3), "tag", "Ball");
    var bumper = make<ForceOnCollision>("bumper", "force", new Vector2(-4, 0));
    var lift = make<VelocityOnTrigger>("lift", "velocity", new Vector2(1, 20), "onlyCarBody", false);

    enter(jump, rock);
    Assert.False(level.shakeIsPaused);
    enter(jump, car);
    enter(jump, car);
    Assert.True(level.shakeIsPaused);
    Assert.True(car.attachedRigidbody.angularVelocity > 0);
    foreach (var c in new[] { car, rock, ball }) {
      enter(wind, c);
      enter(magnet, c);
    }
    Assert.Equal(new Vector2(0, 3), ball.attachedRigidbody.velocity);
    hit(bumper, wheel);
    enter(lift, ball);

    Assert.Equal(new Vector2(-4, 10), car.attachedRigidbody.velocity);
    Assert.Equal(Vector2.zero, wheel.attachedRigidbody.velocity);
    Assert.Equal(new Vector2(5, 0), rock.attachedRigidbody.velocity);
    Assert.Equal(new Vector2(1, 20), ball.attachedRigidbody.velocity);
  }

  [Fact]
  public void aTriggerBoostsThePlayersCarOnceForAWhileAndAnotherMakesItLose() {
    var car = (Car) playing(CarsTests.wheeled<Car>()).car;
    var chassis = car.body.GetComponent<Collider2D>();
    var wheel = car.leftWheel.GetComponent<Collider2D>();
    var boost = make<CarBoostOnTrigger>("boost", "speedMultiplier", 2f, "boostDuration", 1f);
    var pit = add<DieOnTrigger>("pit");

    enter(boost, wheel);
    Assert.Equal(1, car.calculatedBoost);
    enter(boost, chassis);
    Assert.Equal(2, car.calculatedBoost);
    EngineLoop.runFor(1.1f);
    enter(boost, chassis);
    Assert.Equal(1, car.calculatedBoost);
    enter(pit, wheel);
    Assert.False(car.lost);
    enter(pit, chassis);
    Assert.True(car.lost);
  }

  [Fact]
  public void levelEventsFireWhenThePlayScreenStartsAndAsThePlayersCarGainsLosesOrReachesHp() {
    var car = playing(setup: world => set(world, "_playerStartingHp", some(new UnityOptionInt(), 3))).car;
    make<UnityEventOnPlayScreenInit>("intro code", "codeEvent", code("intro code"), "unityEvent", ev("intro"));
    var events = new GameObject("hp events");
    var gained = make<CarEventOnHpGain>(events, "events", code("gained"), "notOnHp", new int[0]);
    var lost = make<CarEventOnHpLoss>(events, "events", code("lost"), "notOnHp", new[] { 1 });
    var five = make<DoUnityEventOnHp>(events, "onHp", 5, "evt", ev("five"));
    make<CarEvents>(events, "onHpChanged", new CarEventOnHpChange[] { gained, lost, five });
    var ouch = make<UnityEventWithCooldownAndHp>("ouch", "notOnHp", new[] { 1, 2 }, "evt", ev("ouch"));
    var hp = car.healthOpt.get;

    foreach (var value in new uint[] { 2, 1, 5, 4 }) hp.value = value;
    EngineLoop.runFor(1.6f);
    ouch.onEvent();
    ouch.onEvent();
    hp.value = 2;
    EngineLoop.runFor(1.6f);
    ouch.onEvent();

    Assert.Equal(new[] { "intro code", "intro", "lost", "gained", "five", "lost", "ouch", "lost" }, log);
  }

  [Fact]
  public void cameraEventsChaseATargetAndComeBackTurnAndShiftTheCameraOverTimeAndShakeIt() {
    var level = playing();
    var camera = level.camera.transform;
    EngineLoop.frame();
    var player = camera.position;
    var balloon = new GameObject("balloon").transform;
    balloon.position = new Vector3(10, 5);

    make<CameraChaseEvent>("chase", "transformToChase", balloon, "duration", 0.05f).onEvent();
    EngineLoop.frames(60);
    CarsTests.near(new Vector3(10, 5, -40), camera.position);
    make<CameraResetChaseEvent>("back", "duration", 1f).onEvent();
    EngineLoop.runFor(0.5f);
    Assert.Equal((player.z - 40) / 2, camera.position.z, 0.01f);
    EngineLoop.runFor(0.51f);
    CarsTests.near(player, camera.position);

    make<CameraRotationOffsetOverTime>("tilt", "rotation", new Vector3(0, 0, 10), "duration", 0.5f).onEvent();
    make<MoveCameraOffsetOverTime>("shift", "offset", new Vector3(3, 0), "duration", 2f).onEvent();
    add<CameraShake>("shake").shake();
    Assert.Equal((0.5f, 0.2f), (level.customShakeSeconds, level.customShakeMagnitude));
    EngineLoop.runFor(0.25f);
    Assert.Equal(5, camera.localEulerAngles.z, 1);
    EngineLoop.runFor(0.3f);
    Assert.Equal(10, camera.localEulerAngles.z, 3);
    Assert.Equal(new CameraOffsetData(new Vector3(3, 0), 2), level.customCameraOffset);
  }

  [Fact]
  public void aBillboardFacesTheLevelsCameraAndALookAtFollowsThePlayersCarOrItsTarget() {
    var level = playing();
    EngineLoop.frame();
    var sign = make<Billboard>("sign", "lockZ", true, "lockRotation", new Vector3(0, 0, 7));
    sign.transform.position = level.camera.transform.position + new Vector3(-10, 0);
    var eye = new GameObject("eye").transform;
    eye.position = level.car.body.position + new Vector2(5, 0);
    make<TransformLookAt>("watcher", "lookingObject", eye, "targetType", TransformLookAt.TargetType.Player);
    var sunflower = new GameObject("sunflower").transform;
    var sun = new GameObject("sun").transform;
    sun.position = new Vector3(0, 0, -3);
    make<TransformLookAt>("turner", "lookingObject", sunflower, "lookAt", sun);

    EngineLoop.frame();

    Assert.Equal(90, sign.transform.eulerAngles.y, 3);
    Assert.Equal(7, sign.transform.eulerAngles.z, 3);
    Assert.Equal(270, eye.eulerAngles.y, 3);
    Assert.Equal(180, sunflower.eulerAngles.y, 3);
  }

  [Fact]
  public void anAiCarDrivesWhenToldAndFinishesAtTheLineWhileARivalsSpeedFollowsItsDistanceToThePlayer() {
    var ai = CarsTests.wheeled<Car>();
    var autoPlay = make<CarAutoPlay>("ai", "car", ai);
    EngineLoop.frames(2, 0.02f);
    Assert.Equal(0, ai.body.velocity.x);
    autoPlay.setGo(true);
    EngineLoop.frames(2, 0.02f);
    Assert.True(ai.body.velocity.x > 0);
    EngineLoop.send(ai.body.gameObject, "OnTriggerEnter2D", body("coin", SRLayers.Default));
    Assert.False(autoPlay.finished.value);
    var line = body("finish", SRLayers.Default);
    line.tag = "Finish";
    EngineLoop.send(ai.body.gameObject, "OnTriggerEnter2D", line);
    Assert.True(autoPlay.finished.value);

    playing(CarsTests.wheeled<Car>());
    var rival = CarsTests.wheeled<Car>();
    rival.maxSpeed = 30;
    var fast = new CarSpeedParameters(rival);
    rival.maxSpeed = 10;
    make<EnemySpeedByDistance>(rival.gameObject, "configs", new[] {
      new object[] { "minDist", -1000f, "maxDist", -5f, "parameters", fast, "onActivate", ev("catch up") },
      new object[] { "minDist", -5f, "maxDist", 1000f, "parameters", new CarSpeedParameters(rival), "onActivate", ev("keep pace") }
    });
    Assert.Equal(30, rival.maxSpeed);
    EngineLoop.frame(0.02f);
    Assert.Equal(10, rival.maxSpeed);
    rival.body.position = new Vector2(-20, 0);
    EngineLoop.frame(0.02f);
    Assert.Equal(30, rival.maxSpeed);
    Assert.Equal(new[] { "catch up", "keep pace", "catch up" }, log);
  }

  [Fact]
  public void triggersReportToAnalyticsOncePerCooldownAndPlayTheirSoundOnceAtTheVolumeOfItsDistanceToTheCamera() {
    var analytics = new ServicesTests.Recorded();
    AnalyticsOnTrigger.analytics = analytics;
    var sign = make<AnalyticsOnTrigger>("sign", "action", "passed", "label", "bridge");
    var car = body("car", SRLayers.Body);
    enter(sign, body("rock", SRLayers.Terrain));
    enter(sign, body("wheel", SRLayers.Wheel));
    enter(sign, car);
    EngineLoop.runFor(1.1f);
    enter(sign, car);
    Assert.Equal(new[] { "passed bridge", "passed bridge" }, analytics.events.Cast<AE_OnTrigger>().Select(e => e.action + " " + e.label));

    var camera = playing().camera.transform;
    var part = Object.FindObjectOfType<Level>().worldBindingLp;
    part.useSoundEffectPlayerDistance = true;
    part.soundDistanceCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    var sound = ScriptableObject.CreateInstance<SoundInfo>();
    sound.clips = new[] { clip(1) };
    var horn = make<SoundEffectOnTrigger>("horn", "soundInfo", sound, "onlyOnce", true);
    enter(horn, body("bot", SRLayers.Wheel));
    car.transform.position = camera.position + new Vector3(25, 0);
    enter(horn, car);
    enter(horn, car);
    Assert.Equal(0.5f, Object.FindObjectsOfType<AudioSource>().Single(a => a.clip == sound.clips[0]).volume, 3);
  }

  class Scrolled : MonoBehaviour, IScrollHandler {
    public readonly List<Vector2> deltas = new List<Vector2>();
    public void OnScroll(PointerEventData data) => deltas.Add(data.scrollDelta);
  }

  [Fact]
  public void whileAGamepadIsConnectedItsTriggersAndTheScreenEdgesScrollTheListAndItsHintsShow() {
    var list = add<Scrolled>("list");
    var hints = new GameObject("hints");
    var scroller = make<ControllerScrollingGameObject>("scroller", "container", hints, "objectToScroll", list.gameObject,
      "borderScrollingOpt", some(new ControllerScrolling.BorderScrollingOpt(), borders(new List<Image>())));
    var mouse = RxRef.a(new ScreenPosition(Vector2.zero));
    new ControllerScrollingGameObject.Init(scroller, null, mouse);
    var pad = new InputDevice("pad");
    Action scroll = () => {
      pad.press(InputControlType.RightTrigger);
      EngineLoop.frames(2);
      pad.release(InputControlType.RightTrigger);
      mouse.value = new ScreenPosition(new Vector2(25, 100));
      EngineLoop.frame();
      mouse.value = new ScreenPosition(Vector2.zero);
      EngineLoop.frame();
    };

    scroll();
    Assert.False(hints.activeSelf);
    InputManager.AttachDevice(pad);
    try {
      Assert.True(hints.activeSelf);
      scroll();
    }
    finally { InputManager.DetachDevice(pad); }
    Assert.False(hints.activeSelf);
    scroll();

    Assert.Equal(new[] { new Vector2(0, 50), new Vector2(0, 50), new Vector2(0, -25) }, list.deltas);
  }

  [Fact]
  public void theSocialPopupFadesInItsShadePopsItsLinksInAfterTheButtonBouncesAndOpensTheirPages() {
    var prefab = Prefabs.asset<SocialBinding>();
    var youtube = CarsTests.get<UIClickForwarder>(prefab, "youtube").transform;
    CarsTests.get<GameObject>(prefab, "container").SetActive(false);
    CarsTests.get<UIClickForwarder>(prefab, "shade").gameObject.SetActive(false);
    set(prefab, "toggleButtonAnims", new SocialBinding.AnimParams(Vector3.one, new[] { new SocialBinding.TweenTo(2 * Vector3.one, 0.2f) }));
    set(prefab, "toggleButtonImageAnims", new SocialBinding.AnimParams(Vector3.one, new SocialBinding.TweenTo[0]));
    set(prefab, "socialAnims", new[] {
      new SocialBinding.Animations(youtube, new SocialBinding.AnimParams(Vector3.zero, new[] { new SocialBinding.TweenTo(Vector3.one, 0.3f) }))
    });
    var analytics = new ServicesTests.Recorded();
    new SocialBinding.Init(prefab, add<RectTransform>("start screen"), analytics);
    var popup = Object.FindObjectsOfType<SocialBinding>().Single(b => b != prefab);
    T part<T>(string field) => CarsTests.get<T>(popup, field);
    void click(string button) =>
      ExecuteEvents.Execute(part<UIClickForwarder>(button).gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);

    click("toggleButton");
    EngineLoop.runFor(0.15f);
    Assert.True(part<UIClickForwarder>("shade").gameObject.activeSelf);
    Assert.False(part<GameObject>("container").activeSelf);
    EngineLoop.runFor(0.2f);
    Assert.True(part<GameObject>("container").activeSelf);
    Assert.InRange(part<UIClickForwarder>("youtube").transform.localScale.x, 0.2f, 0.8f);
    EngineLoop.runFor(0.3f);
    Assert.Equal(Vector3.one, part<UIClickForwarder>("youtube").transform.localScale);
    Assert.Equal(new Color(0, 0, 0, 0.7f), part<Image>("shadeImage").color);
    click("twitter");
    Assert.Contains("twitter", Application.lastOpenedUrl);

    click("shade");
    Assert.False(part<GameObject>("container").activeSelf);
    Assert.True(part<UIClickForwarder>("shade").gameObject.activeSelf);
    EngineLoop.runFor(0.35f);
    Assert.False(part<UIClickForwarder>("shade").gameObject.activeSelf);
    Assert.Equal(Color.clear, part<Image>("shadeImage").color);
  }
}

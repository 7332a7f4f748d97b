/*
 * Exercises the car types end to end. Each test builds a car the way its prefab is laid out: a
 * script on the root, a body child and wheel children on motor hinges, with private fields filled
 * by reflection. It then calls init, and a Driver component feeds a drive mode and tilt into
 * updatePhysics at every 0.02 s step, as the play screen would. Contacts and hits are sent as
 * collision messages before each step, so wheel, roof and animation states depend only on what the
 * test sends. Some tests reach level scripts through CarFunctions and a play screen started by
 * PlayTests.play, whose static level reference Dispose clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Code;
using Assets.Code.Advanced;
using Assets.Code.Cars;
using Assets.Code.CarVisuals;
using Assets.Code.Models;
using Assets.Code.Pony;
using Assets.Code.Screens;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Utils;
using Assets.modules.code_events.Events;
using Code.Cars.events;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.ObroVia.unity_serialization;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using CarSkin = System.Tpl<Assets.Code.Cars.CarBinding, Assets.Code.CarSprites, UnityEngine.Audio.AudioMixerGroup>;

/// <summary>The cars' jobs: cars built as their prefabs hold them, driven step by step as the play screen drives them.</summary>
public class CarsTests : EngineTest {
  /// <summary>Plays the play screen's part: drives the car at each physics step.</summary>
  class Driver : MonoBehaviour {
    public BaseCar car;
    public BaseCar.DriveMode mode = BaseCar.DriveMode.Nothing;
    public float tilt;
    /// <summary>
    /// FixedUpdate runs once per physics step, so a change to mode or tilt takes effect at the next
    /// step.
    /// </summary>
    void FixedUpdate() => car.updatePhysics(mode, tilt);
  }

  /// <summary>
  /// Code event that appends its object's name to log; the dragon's full-upgrade event uses it.
  /// </summary>
  class Logged : CodeEvent {
    public List<string> log;
    public override void onEvent() => log.Add(name);
  }

  /// <summary>
  /// Hp-change listener that logs its object's name with the new hp, such as "later 5".
  /// </summary>
  class HpLogged : CarEventOnHpChange {
    public List<string> log;
    public override void onHpChanged(uint hp) => log.Add(name + " " + hp);
  }

  /// <summary>
  /// Short names for the two drive modes the tests use; noHp and noSkin go to init when a car needs
  /// neither.
  /// </summary>
  const BaseCar.DriveMode forward = BaseCar.DriveMode.AccelerateForward, nothing = BaseCar.DriveMode.Nothing;
  static readonly Option<WorldBinding.PlayerHp> noHp = F.none<WorldBinding.PlayerHp>();
  static readonly Option<CarSkin> noSkin = F.none<CarSkin>();
  static readonly LevelNumber level1 = new LevelNumber(1);
  /// <summary>
  /// Event names and hp entries in arrival order, fresh for each test.
  /// </summary>
  readonly List<string> log = new List<string>();
  /// <summary>
  /// Inactive parent for prefab objects, made on first use and shared by every prefab in one test.
  /// </summary>
  GameObject holder;

  /// <summary>
  /// The play screen's private static current-level reference, read by reflection so Dispose can
  /// clear it.
  /// </summary>
  internal static IRxRef<Option<PlayScreen.Init.LevelInit>> playScreen =>
    (IRxRef<Option<PlayScreen.Init.LevelInit>>) typeof(PlayScreen)
      .GetProperty("_instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

  /// <summary>
  /// Clears the current level before the base cleanup, so a level started by one test is not seen
  /// by the next.
  /// </summary>
  public override void Dispose() {
    playScreen.value = F.none<PlayScreen.Init.LevelInit>();
    base.Dispose();
  }

  /// <summary>
  /// Reads an instance field of any visibility by name; a name with no field fails with a null
  /// reference.
  /// </summary>
  internal static A get<A>(object target, string field) =>
    (A) target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

  /// <summary>A prefab asset: out of the scene until instantiated.</summary>
  T prefab<T>(string name) where T : Component {
    // Children of an inactive holder stay inactive, so their start-up code waits until the prefab
    // is instantiated.
    if (!holder) {
      holder = new GameObject("prefabs");
      holder.SetActive(false);
    }
    var go = new GameObject(name);
    go.transform.SetParent(holder.transform);
    return go.AddComponent<T>();
  }

  /// <summary>
  /// Empty child at localPosition; SetParent with false keeps local values, so the position is
  /// relative to parent.
  /// </summary>
  static Transform spot(Component parent, string name, Vector3 localPosition = default(Vector3), int layer = 0) {
    var go = new GameObject(name) { layer = layer };
    go.transform.SetParent(parent.transform, false);
    go.transform.localPosition = localPosition;
    return go.transform;
  }

  static T child<T>(Component parent, string name, Vector3 localPosition = default(Vector3), int layer = 0) where T : Component =>
    spot(parent, name, localPosition, layer).gameObject.AddComponent<T>();

  /// <summary>A car's look (Resources/CarSprites), its optional wheels unset.</summary>
  CarSprites carLook(string name) {
    // Both wheel sprite slots start as empty options; tests fill them with some when they need
    // tyres.
    var s = prefab<CarSprites>(name);
    set(s, "leftWheelOpt", new UnityOptionGameObject());
    set(s, "rightWheelOpt", new UnityOptionGameObject());
    return s;
  }

  static Rigidbody2D body(Component car) {
    // The body sits on the Body layer with a 3×1 box; init copies the centerOfMass marker 0.4
    // below it into the rigidbody, as the init test checks.
    var b = child<Rigidbody2D>(car, "body", Vector3.zero, SRLayers.Body);
    b.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(3, 1);
    set(car, "_body", b);
    set(car, "centerOfMass", spot(b, "centerOfMass", new Vector3(0, -0.4f)));
    return b;
  }

  static Rigidbody2D wheel(Component car, Rigidbody2D body, string name, float x) {
    // Wheels hang 1 below the root at x ±1 on the Wheel layer, hinged to the body with motors on.
    var w = child<Rigidbody2D>(car, name, new Vector3(x, -1), SRLayers.Wheel);
    w.gameObject.AddComponent<CircleCollider2D>();
    var joint = w.gameObject.AddComponent<HingeJoint2D>();
    joint.connectedBody = body;
    joint.useMotor = true;
    return w;
  }

  /// <summary>A car as its prefab holds it: the script on the root, a body, two wheels on motor hinges.</summary>
  internal static T wheeled<T>() where T : BaseCarWithWheels {
    // Left wheel at x -1, right at x 1, both fed to the car's private wheel fields.
    var car = add<T>("car");
    var b = body(car);
    set(car, "_leftWheel", wheel(car, b, "wheel_left", -1));
    set(car, "_rightWheel", wheel(car, b, "wheel_right", 1));
    return car;
  }

  /// <summary>
  /// The Driver goes on the car's own object, so destroying the car or disabling the Driver stops
  /// the driving.
  /// </summary>
  static Driver drive(BaseCar car, BaseCar.DriveMode mode = BaseCar.DriveMode.Nothing) {
    var driver = car.gameObject.AddComponent<Driver>();
    driver.car = car;
    driver.mode = mode;
    return driver;
  }

  /// <summary>
  /// Runs count steps of 0.02 s, calling each before every step; a part stops seeing a contact once
  /// it is no longer sent, so contacts are resent through each.
  /// </summary>
  static void steps(int count, Action each = null) {
    for (var i = 0; i < count; i++) {
      each?.Invoke();
      EngineLoop.frame(0.02f);
    }
  }

  /// <summary>
  /// One stay contact at c's own position with an upward normal.
  /// </summary>
  static void contact(Component c, Collider2D other) =>
    EngineLoop.send(c.gameObject, "OnCollisionStay2D", new Collision2D(other, Vector2.zero, new ContactPoint2D(c.transform.position, Vector2.up)));

  /// <summary>
  /// An enter message with no contact points, which the car counts as a new hit, unlike contact.
  /// </summary>
  static void hit(Component c, Collider2D other) => EngineLoop.send(c.gameObject, "OnCollisionEnter2D", new Collision2D(other, Vector2.zero));

  /// <summary>
  /// Terrain-layer box at the origin.
  /// </summary>
  static BoxCollider2D ground(string name = "ground") {
    var g = add<BoxCollider2D>(name);
    g.gameObject.layer = SRLayers.Terrain;
    return g;
  }

  internal static CarBinding carBinding(string id, string title) {
    // A car binding whose private purchase data carries id and title at a price of 99, with no
    // sweet pricing group.
    var binding = ScriptableObject.CreateInstance<CarBinding>();
    set(binding, "_iapData", new PermanentIAP(new IAPListing { title = title }, new Price(99), id, F.none<SweetPricingGroup>()));
    return binding;
  }

  /// <summary>
  /// Skin tuple with a fresh binding, the given sprites and no mixer group.
  /// </summary>
  static Option<CarSkin> skin(CarSprites sprites) => F.some(F.t(carBinding("car", "Car"), sprites, (AudioMixerGroup) null));

  /// <summary>
  /// Option filled through its private fields _isSome and _value.
  /// </summary>
  static UnityOptionGameObject some(GameObject go) {
    var opt = new UnityOptionGameObject();
    set(opt, "_isSome", true);
    set(opt, "_value", go);
    return opt;
  }

  /// <summary>
  /// Unity's Vector3 == compares within a small tolerance, so this asserts near-equality and prints
  /// both values on failure.
  /// </summary>
  internal static void near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");

  static Material material(string name) => new Material(Shader.Find("Sprites/Default")) { name = name };

  internal static SkeletonAnimation skeleton(Component parent, params string[] slots) {
    // One slot per name, each showing an attachment of the same name from the default skin, so
    // tests can hide, show and colour slots by name.
    var data = new SkeletonData { defaultSkin = new Spine.Skin("default") };
    for (var i = 0; i < slots.Length; i++) {
      data.slots.Add(new SlotData(i, slots[i]) { attachmentName = slots[i] });
      data.defaultSkin.AddAttachment(i, slots[i], new RegionAttachment(slots[i]));
    }
    var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
    asset.skeletonData = data;
    var go = spot(parent, "skeleton").gameObject;
    // The object is inactive while the data asset is assigned, so the animation starts from that
    // asset once activated.
    go.SetActive(false);
    var animation = go.AddComponent<SkeletonAnimation>();
    animation.skeletonDataAsset = asset;
    go.SetActive(true);
    return animation;
  }

  [Fact]
  public void gasPushesTheCarUpToItsMaxSpeedABoostLiftsTheCapReleaseBrakesAndTiltTurnsIt() {
    var car = wheeled<Car>();
    set(car, "brakeWhenReleased", true);
    set(car, "brakeWheelForce", 80f);
    var joint = car.body.gameObject.AddComponent<WheelJoint2D>();
    joint.connectedBody = car.rightWheel;
    joint.useMotor = true;
    // The extra WheelJoint2D on the body lets the test check motor values on a wheel joint as well
    // as on the hinges.
    car.init(true, noHp, noSkin, level1);
    var driver = drive(car, forward);
    var hinge = car.leftWheel.GetComponent<HingeJoint2D>();
    // One forward step: hinges get motor speed 1500, the wheel joint -1500 with torque 50, and the
    // body reaches an x velocity of 2.
    steps(1);
    Assert.True(hinge.useMotor);
    Assert.Equal(1500, hinge.motor.motorSpeed);
    Assert.Equal(-1500, joint.motor.motorSpeed);
    Assert.Equal(50, joint.motor.maxMotorTorque);
    Assert.Equal(2, car.body.velocity.x, 3);

    // At 25 the motors switch off and the velocity holds, so 25 is at or above this car's speed
    // cap.
    car.body.velocity = new Vector2(25, 0);
    steps(1);
    Assert.Equal(25, car.body.velocity.x, 3);
    Assert.False(hinge.useMotor);
    // The boost adds 2 for its duration, so one step takes the car from 25 to 27.
    car.speedBoost(2, 1);
    steps(1);
    Assert.Equal(27, car.body.velocity.x, 3);
    // After 60 more steps (1.2 s) the speed no longer changes from one step to the next.
    steps(60);
    var afterBoost = car.body.velocity.x;
    steps(1);
    Assert.Equal(afterBoost, car.body.velocity.x, 3);

    // Released with brakeWhenReleased on: motors come on at speed 0 with brakeWheelForce 80 as
    // torque, and that step leaves the body's velocity unchanged.
    driver.mode = nothing;
    driver.tilt = 1;
    steps(1);
    Assert.Equal(afterBoost, car.body.velocity.x, 3);
    Assert.True(joint.useMotor);
    Assert.Equal(0, joint.motor.motorSpeed);
    Assert.Equal(80, hinge.motor.maxMotorTorque);
    // Tilt 1 gives a positive angular velocity, holding it adds no more, and tilt -1 lowers it.
    var turning = car.body.angularVelocity;
    Assert.True(turning > 0);
    steps(1);
    Assert.Equal(turning, car.body.angularVelocity);
    driver.tilt = -1;
    steps(1);
    Assert.True(car.body.angularVelocity < turning);
  }

  [Fact]
  public void aCarStuckOnItsRoofLosesOnceItsWheelsHaveNotTouchedForItsDelay() {
    var car = wheeled<Car>();
    car.init(true, noHp, noSkin, level1);
    drive(car);
    // Upside down against a terrain box. 250 steps with a wheel touching keep it in play; 150
    // steps (3 s) with only the body touching do not end the run, and 75 more (4.5 s in all) do.
    car.body.rotation = 180;
    var roof = ground();
    steps(250, () => { contact(car.body, roof); contact(car.leftWheel, roof); });
    Assert.False(car.lost);
    steps(150, () => contact(car.body, roof));
    Assert.False(car.lost);
    steps(75, () => contact(car.body, roof));
    Assert.True(car.lost);
  }

  [Fact]
  public void initSetsHpSkinAndCentreOfMassAndReportsCoinsTheFinishAndBodyHits() {
    var car = wheeled<Car>();
    // Hp 3 of max 5; the skin's sprites become a child of the body and the centre of mass comes
    // from the body's marker.
    car.init(true, F.some(new WorldBinding.PlayerHp(3, F.some(5u))), skin(carLook("sprites")), level1);
    Assert.Equal(3u, car.healthOpt.get.value);
    Assert.Equal(5u, car.maxHealthOpt.get);
    Assert.Equal(car.body.transform, car.carSprites.transform.parent);
    near(new Vector2(0, -0.4f), car.body.centerOfMass);

    var triggers = new List<string>();
    var finished = 0;
    var hits = 0;
    car.carTrigger.subscribe(c => triggers.Add(c.name));
    car.finishTrigger.subscribe(_ => finished++);
    car.collisions.subscribe(_ => hits++);
    var coin = add<BoxCollider2D>("coin");
    coin.tag = "coin";
    var finish = add<BoxCollider2D>("finish line");
    finish.tag = "Finish";
    // Every trigger is reported on carTrigger, but only the Finish tag fires finishTrigger.
    EngineLoop.send(car.body.gameObject, "OnTriggerEnter2D", coin);
    Assert.Equal(0, finished);
    EngineLoop.send(car.body.gameObject, "OnTriggerEnter2D", finish);
    Assert.Equal(1, finished);
    Assert.Equal(new[] { "coin", "finish line" }, triggers);
    // collisions counts enter hits only: the rock's hit counts, the stay contact does not.
    hit(car.body, ground("rock"));
    contact(car.body, ground());
    Assert.Equal(1, hits);
  }

  [Fact]
  public void wheelContactsTellTheGameOfWheelsInAirWheeliesTheGroundSpriteAndHeadHits() {
    var car = wheeled<Car>();
    car.init(true, noHp, noSkin, level1);
    drive(car);
    var grass = ground("grass");
    var sprite = grass.gameObject.AddComponent<SpriteRenderer>().sprite = Prefabs.blankSprite;
    // Both wheels on grass; wheelTouch carries the sprite of the ground touched.
    Action both = () => { contact(car.leftWheel, grass); contact(car.rightWheel, grass); };
    steps(1, both);
    Assert.False(car.wheelsInAir);
    Assert.Equal(sprite, car.wheelTouch.value.get);
    // Three steps with no contacts make the car airborne and clear the sprite.
    steps(3);
    Assert.True(car.wheelsInAir);
    Assert.True(car.wheelTouch.value.isNone);

    // Only the left wheel down for 100 steps reads as a BACK wheelie; both wheels down ends it.
    steps(100, () => contact(car.leftWheel, grass));
    Assert.Equal(BaseCar.WheelieState.BACK, car.wheelieState.value);
    steps(1, both);
    Assert.Equal(BaseCar.WheelieState.NONE, car.wheelieState.value);

    var headHits = 0;
    car.headHit.subscribe(_ => headHits++);
    // The car's own wheel collider is not a head hit; terrain is.
    hit(car.body, car.leftWheel.GetComponent<Collider2D>());
    Assert.Equal(0, headHits);
    hit(car.body, grass);
    Assert.Equal(1, headHits);
  }

  [Fact]
  public void aTrickBikeLeansItsRiderWithTiltAndCountsFlipsIntoTheLevelResult() {
    var bike = wheeled<AdvancedCar>();
    // bikerHead on the Biker_Cage layer; a hit on it later ends the perfect run.
    var head = child<Rigidbody2D>(bike.body, "head", new Vector3(0, 2), SRLayers.Biker_Cage);
    set(bike, "isMotorcycle", true);
    set(bike, "bikerHead", head);
    var rider = child<BikerJointSettings>(bike, "rider");
    var hip = child<HingeJoint2D>(rider, "hip");
    set(rider, "joints", new[] { new BikerJointSettings.JointTarget { joint = hip, backSpeed = 30, forwardSpeed = -30 } });
    set(bike, "jointSettings", rider);
    bike.init(true, noHp, noSkin, level1);
    bike.initAdvanced(RxRef.a(PlayScreen.PlayState.PLAYING));
    var driver = drive(bike);

    // Tilt 1 runs the hip motor at backSpeed 30 and turns the bike; a negative tilt switches to
    // forwardSpeed -30.
    driver.tilt = 1;
    steps(1);
    Assert.Equal(30, hip.motor.motorSpeed);
    Assert.True(bike.body.angularVelocity > 0);
    driver.tilt = -0.5f;
    steps(1);
    Assert.Equal(-30, hip.motor.motorSpeed);
    driver.tilt = 0;

    var flips = new List<bool>();
    bike.flipPerformed.subscribe(t => flips.Add(t._1));
    // Rotation climbs through a full turn, 0 to 350 to 10, then runs back through a full turn down
    // to 10. The turns report true then false, and the result counts one backflip and one
    // frontflip.
    foreach (var angle in new[] { 0, 60, 120, 180, 240, 300, 350, 10, 300, 240, 180, 120, 60, 10 }) {
      bike.body.rotation = angle;
      steps(1);
    }
    Assert.Equal(new[] { true, false }, flips);
    var result = bike.toLevelCompletedData();
    Assert.Equal(1, result.backflips);
    Assert.Equal(1, result.frontflips);
    Assert.True(result.perfectRun);
    hit(head, ground());
    Assert.False(bike.toLevelCompletedData().perfectRun);
  }

  [Fact]
  public void aBoatIsPushedByItsPropellerOnlyInWaterAndRightsItselfWhenStuckOnItsBack() {
    var boat = add<BoatCar>("boat");
    var b = body(boat);
    // The propeller is a stay trigger behind and below the body; out of water the forward mode
    // moves nothing.
    var propeller = child<Trigger2DStay>(b, "propeller", new Vector3(-1.5f, -0.5f));
    var foam = child<ParticleSystem>(b, "foam");
    set(boat, "motorTrigger", propeller);
    set(boat, "forceRight", 0f);
    set(boat, "motorParticles", foam);
    set(boat, "particlesParent", spot(b, "particles"));
    boat.init(true, noHp, noSkin, level1);
    var driver = drive(boat, forward);
    steps(1);
    Assert.Equal(Vector2.zero, b.velocity);
    var water = add<BoxCollider2D>("water");
    // Water in the propeller trigger lets one step push the body to x 2 and starts the foam; after
    // it exits the speed holds but the foam stops.
    EngineLoop.send(propeller.gameObject, "OnTriggerEnter2D", water);
    steps(1);
    Assert.Equal(2, b.velocity.x, 3);
    Assert.True(foam.emission.enabled);
    EngineLoop.send(propeller.gameObject, "OnTriggerExit2D", water);
    steps(1);
    Assert.Equal(2, b.velocity.x, 3);
    Assert.False(foam.emission.enabled);

    driver.mode = nothing;
    // Stuck on its back it is still at 180 after 150 steps (3 s) and upright after 150 more.
    b.rotation = 180;
    steps(150);
    Assert.Equal(180, b.rotation, 1);
    steps(150);
    Assert.True(b.rotation < 1 || b.rotation > 359);
  }

  /// <summary>
  /// A gun with a projectile prefab, a muzzle 2 ahead, a flash emitter and a 2 s cooldown.
  /// </summary>
  CarProjectileBinding gun(Component dragon, string bullet) {
    var g = child<CarProjectileBinding>(dragon, bullet + " gun");
    g.projectilePrefab = prefab<ProjectileMovement>(bullet);
    g.projectilePrefab.body = g.projectilePrefab.gameObject.AddComponent<Rigidbody2D>();
    set(g.projectilePrefab, "projectileImage", spot(g.projectilePrefab, "image"));
    g.shotPosition = spot(g, "muzzle", new Vector3(2, 0));
    g.particles = child<ParticleSystem>(g, "flash");
    g.fireCooldown = 2;
    return g;
  }

  /// <summary>
  /// Dragon for a level number: forwardSpeedMax 30, the bullet gun first and the fireball gun
  /// second, no shields and a logged full-upgrade event. It starts at hp 3 with no max and is
  /// driven forward.
  /// </summary>
  DragonCar dragon(int level) {
    var d = add<DragonCar>("dragon");
    body(d);
    set(d, "forwardSpeedMax", 30f);
    set(d, "forwardSpeedChangeRate", 0f);
    set(d, "projectiles", new[] { gun(d, "bullet"), gun(d, "fireball") });
    set(d, "prefireParticles", child<ParticleSystem>(d, "prefire"));
    set(d, "shields", new DragonCar.Shield[0]);
    var full = add<Logged>("fully upgraded");
    full.log = log;
    set(d, "evtAfterFullUpgrade", new CodeEvent[] { full });
    d.init(true, F.some(new WorldBinding.PlayerHp(3, F.none<uint>())), skin(carLook("dragon sprites")), new LevelNumber(level));
    drive(d, forward);
    return d;
  }

  static int shots(string bullet) => Object.FindObjectsOfType<ProjectileMovement>().Count(p => p.name == bullet + "(Clone)");

  [Fact]
  public void aDragonFliesShootsAtItsGunsPaceAndKeepsItsUpgradeAndHpIntoTheNextLevel() {
    var d = dragon(1);
    steps(1);
    Assert.Equal(new Vector2(10, 15), d.body.velocity);
    // 224 steps are 4.48 s, room for three bullets at a 2 s cooldown; each shot moves at (30, 0).
    steps(224);
    Assert.Equal(3, shots("bullet"));
    var shot = Object.FindObjectsOfType<ProjectileMovement>().First(p => p.name == "bullet(Clone)");
    Assert.Equal(new Vector2(30, 0), shot.body.velocity);
    near(new Vector3(2, 0), shot.transform.position);

    // Control passes to a running play screen with this dragon; turning shooting and flight off
    // through the level script holds the bullet count at 3 and the play screen's car still.
    var functions = add<CarFunctions>("script");
    d.GetComponent<Driver>().enabled = false;
    var playing = PlayTests.play(Prefabs.asset<StandardPlayUI>(), d, look: carLook("dragon sprites")).car;
    functions.setDragonShootingActive(false);
    functions.setDragonActive(false);
    steps(100);
    Assert.Equal(3, shots("bullet"));
    Assert.Equal(0, playing.body.velocity.x);

    // An upgrade and hp 2 carry from level 1 into level 2: the new dragon starts at hp 2 and fires
    // from its fireball gun, and a second upgrade fires the full-upgrade event.
    d.upgradeDragon();
    d.healthOpt.get.value = 2;
    Object.Destroy(d.gameObject);
    var next = dragon(2);
    Assert.Equal(2u, next.healthOpt.get.value);
    steps(2);
    Assert.Equal(1, shots("fireball"));
    next.upgradeDragon();
    Assert.Equal(new[] { "fully upgraded" }, log);

    next.GetComponent<Driver>().enabled = false;
    // A dragon for level 5 starts again at hp 3 and fires bullets.
    var later = dragon(5);
    Assert.Equal(3u, later.healthOpt.get.value);
    steps(2);
    Assert.Equal(4, shots("bullet"));
  }

  [Fact]
  public void aTappedTrainRollsOnForAWhilePullingItsWagonsAndWearsTheLevelsWagonSkin() {
    var train = wheeled<TrainCar>();
    var wagon = child<Rigidbody2D>(train, "wagon", new Vector3(-4, 0));
    var smoke = child<ParticleSystem>(train, "smoke");
    set(train, "wagons", new[] { wagon });
    set(train, "wagonForce", 10f);
    set(train, "wagonFullMaxSpeed", 5f);
    set(train, "smokeParticles", smoke);
    set(train, "brakeParticles", child<ParticleSystem>(train, "brake"));
    // WagonSkins is a private nested type, so the array and its items are built by reflection;
    // each item holds one inactive look.
    var skinType = typeof(TrainCar).GetNestedType("WagonSkins", BindingFlags.NonPublic);
    var skins = Array.CreateInstance(skinType, 2);
    var looks = new[] { new GameObject("red"), new GameObject("blue") };
    for (var i = 0; i < 2; i++) {
      looks[i].SetActive(false);
      var item = Activator.CreateInstance(skinType, true);
      set(item, "skins", new[] { looks[i] });
      skins.SetValue(item, i);
    }
    set(train, "wagonSkins", skins);
    // Level 2 turns the second look on and leaves the first off.
    train.init(true, noHp, noSkin, new LevelNumber(2));
    Assert.False(looks[0].activeSelf);
    Assert.True(looks[1].activeSelf);

    // A maxSpeed of 100 keeps the cap out of the way; one forward step, then release.
    train.maxSpeed = 100;
    var driver = drive(train, forward);
    var motor = train.leftWheel.GetComponent<HingeJoint2D>();
    steps(1);
    driver.mode = nothing;
    // 0.4 s after release the motor and smoke still run and the wagon moves at 4.2; 0.2 s later
    // both have stopped.
    steps(20);
    Assert.True(motor.useMotor);
    Assert.True(smoke.isPlaying);
    Assert.Equal(4.2f, wagon.velocity.x, 3);
    steps(10);
    Assert.False(motor.useMotor);
    Assert.False(smoke.isPlaying);
  }

  [Fact]
  public void thePonyWearsTheSavedSkinAndRunsIdlesOrJumpsWithItsMotion() {
    var colors = new List<PonyCustomizeScreen.ColorTabData> {
      new PonyCustomizeScreen.ColorTabData { colorDark = Color.black, colorLight = Color.white },
      new PonyCustomizeScreen.ColorTabData { colorDark = Color.red, colorLight = Color.blue }
    };
    // A skin with the hair items removed and plaukai_2 in colour 1 is saved to prefs before the
    // pony is built.
    var chosen = new PonySkin(colors);
    chosen.readPrefs();
    chosen.removeWithPrefix(PonySkin.CATEGORY_HAIR);
    chosen.setItem("plaukai_2", 1);
    chosen.savePrefs();
    PonyCustomizeScreen.ponySkin = new PonySkin(colors);

    var pony = wheeled<PonyCar>();
    var look = skeleton(pony.body, "akis_1", "akis_2", "plaukai_1", "plaukai_2", "kunas");
    set(pony, "ponyAnimation", look);
    set(pony, "velocityAnimationScale", 0.5f);
    pony.runAnimation = "run";
    pony.idleAnimation = "idle";
    pony.jumpAnimation = "jump";
    pony.init(true, noHp, noSkin, level1);
    Func<string, Slot> slot = look.Skeleton.FindSlot;
    // init shows the saved choice: plaukai_1 and akis_2 hidden, plaukai_2 shown and coloured from
    // tab 1.
    Assert.Null(slot("plaukai_1").Attachment);
    Assert.Null(slot("akis_2").Attachment);
    Assert.NotNull(slot("plaukai_2").Attachment);
    Assert.Equal(1, slot("plaukai_2").R);
    Assert.Equal(1, slot("plaukai_2").v2);

    var driver = drive(pony);
    var meadow = ground();
    Action onGround = () => { contact(pony.leftWheel, meadow); contact(pony.rightWheel, meadow); };
    // Still on the ground it idles; driving forward on the ground runs at time scale 1 with
    // velocityAnimationScale 0.5.
    steps(1, onGround);
    Assert.Equal("idle", look.AnimationName);
    driver.mode = forward;
    steps(2, onGround);
    Assert.Equal("run", look.AnimationName);
    Assert.Equal(1, look.timeScale, 3);
    // Four steps off the ground switch to jump; tilted to 60 with no input, the body turns back
    // with negative angular velocity.
    steps(4);
    Assert.Equal("jump", look.AnimationName);
    pony.body.rotation = 60;
    pony.body.angularVelocity = 0;
    driver.mode = nothing;
    steps(1);
    Assert.True(pony.body.angularVelocity < 0);

    // A saved value readPrefs cannot parse makes it fall back to a skin with plaukai_1 in colour
    // 1.
    PlayerPrefs.SetString("pony-skin", "broken");
    var reset = new PonySkin(colors);
    reset.readPrefs();
    Assert.True(reset.containsItem("plaukai_1", 1));
  }

  [Fact]
  public void wheelSpritesFollowThePhysicsWheelsWithinReachAndCarAnimationsFollowTheCar() {
    var car = wheeled<Car>();
    var sprites = carLook("sprites");
    set(sprites, "leftWheelOpt", some(spot(sprites, "left tyre", new Vector3(-1, -1)).gameObject));
    set(sprites, "rightWheelOpt", some(spot(sprites, "right tyre", new Vector3(1, -1)).gameObject));
    var shaking = child<CarAnimationWithAnimator>(sprites, "shaking");
    shaking.animator = child<Animator>(sprites, "animator");
    shaking.animatorSpeedRatio = 0.1f;
    var rider = child<MultipleCarAnimations>(sprites, "rider");
    set(rider, "skeletonAnimation", skeleton(rider));
    rider.groundAnimation = "ride";
    rider.inAirAnimation = "fly";
    sprites.carAnimations = new CarAnimationBase[] { shaking, rider };
    car.init(true, noHp, skin(sprites), level1);
    // init gives each tyre marker a WheelSprite.
    var tyre = car.carSprites.GetComponentsInChildren<WheelSprite>().First(w => w.name == "left tyre").transform;
    var look = car.carSprites.GetComponentInChildren<SkeletonAnimation>();

    // The tyre follows the physics wheel's position and rotation, and the shake animator's speed
    // is 100 × 0.1 = 10 from the wheel's spin.
    car.leftWheel.transform.position = new Vector3(-1, -1.5f);
    car.leftWheel.transform.rotation = Quaternion.Euler(0, 0, 90);
    car.leftWheel.angularVelocity = -100;
    EngineLoop.frame(0.02f);
    near(new Vector3(-1, -1.5f), tyre.localPosition);
    Assert.Equal(90, tyre.localEulerAngles.z, 3);
    Assert.Equal(10, car.carSprites.GetComponentInChildren<Animator>().GetFloat("speed"), 3);
    Assert.Equal("ride", look.AnimationName);
    // Dropped to -3, the wheel is 2 below the tyre's rest at -1; the tyre stops at -1.8, 0.8 below
    // rest.
    car.leftWheel.transform.position = new Vector3(-1, -3);
    EngineLoop.frame(0.02f);
    near(new Vector3(-1, -1.8f), tyre.localPosition);
    // Locked wheels put the tyre back at its rest point.
    car.lockWheelPositions(true);
    EngineLoop.frame(0.02f);
    near(new Vector3(-1, -1), tyre.localPosition);

    // Three steps without ground contact switch the rider to the in-air animation.
    drive(car);
    steps(3);
    Assert.Equal("fly", look.AnimationName);
  }

  [Fact]
  public void theEngineSoundRisesWithSpeedWhileDrivingAndTurnsSickWithTheCarsMaterial() {
    var car = wheeled<Car>();
    var sprites = carLook("sprites");
    child<SpriteRenderer>(sprites, "paint").sharedMaterial = material("paint");
    var engine = child<CarAudioWithSick>(sprites, "engine");
    engine.audioClip = clip(2);
    engine.sickAudio = clip(1);
    engine.volume = 0.7f;
    engine.sickVolume = 0.4f;
    sprites.customAudio = engine;
    car.init(true, noHp, skin(sprites), level1);
    var sound = car.carSprites.customAudio;
    var audio = sound.GetComponent<AudioSource>();
    // init starts the engine clip playing.
    Assert.True(audio.isPlaying);
    Assert.Equal(engine.audioClip, audio.clip);

    // At speed 10 while driving, pitch is 1.3 and volume 0.7; not driving drops the pitch to 0.8.
    car.body.velocity = new Vector2(10, 0);
    sound.fixedUpdate(true);
    EngineLoop.frame();
    Assert.Equal(1.3f, audio.pitch, 3);
    Assert.Equal(0.7f, audio.volume, 3);
    sound.fixedUpdate(false);
    EngineLoop.frame();
    Assert.Equal(0.8f, audio.pitch, 3);

    // A material other than the car's own swaps in the sick clip at sickVolume; restoring brings
    // back the engine clip.
    car.setMaterial(material("slime"));
    EngineLoop.frame();
    Assert.Equal(engine.sickAudio, audio.clip);
    Assert.Equal(0.4f, audio.volume, 3);
    car.restoreMaterial();
    EngineLoop.frame();
    Assert.Equal(engine.audioClip, audio.clip);

    // Sound off mutes the engine; the setting is turned back on so later tests start with sound.
    Settings.soundsEnabled.value = false;
    EngineLoop.frame();
    var muted = audio.volume;
    Settings.soundsEnabled.value = true;
    Assert.Equal(0, muted);
  }

  [Fact]
  public void aCarIconLoadsTheCarsSpritesByItsIdAndShowsThemScaledOnItsSortingLayer() {
    var binding = carBinding("car.red", "Red Racer");
    var sprites = carLook("red sprites");
    sprites.iconOffset = new Vector2(1, 0);
    sprites.iconScaleFactor = 2;
    child<SpriteRenderer>(sprites, "paint").sortingOrder = 3;
    // loadCarSprites finds the sprites under CarSprites/ plus the binding's id.
    Resources.register("CarSprites/car.red", sprites.gameObject);
    Assert.Equal(sprites, binding.loadCarSprites());

    var display = add<CarSpritesDisplay>("button");
    var title = add<Text>("title");
    var spinner = new GameObject("loading");
    set(display, "carNames", new[] { title });
    set(display, "iconParent", display.transform);
    set(display, "loading", some(spinner));
    // Size 10 with iconScaleFactor 2 gives scale 20, and iconOffset (1, 0) times 20 gives local
    // position (20, 0).
    display.setCar(binding, 10);
    display.showCarSprite.value = true;
    // The first frame shows the title and the spinner; the icon replaces the spinner a frame
    // later.
    EngineLoop.frame();
    Assert.Equal("Red Racer", title.text);
    Assert.True(spinner.activeSelf);
    EngineLoop.frame();
    Assert.False(spinner.activeSelf);
    var icon = display.GetComponentInChildren<CarSprites>();
    near(new Vector3(20, 0), icon.transform.localPosition);
    near(Vector3.one * 20, icon.transform.localScale);
    Assert.Equal((int) SRLayers.UI, icon.gameObject.layer);
    var paint = icon.GetComponentInChildren<SpriteRenderer>();
    Assert.Equal(SRSortingLayers.Car.id, paint.sortingLayerID);
    // A layer offset moves the paint to its sorting layer and adds to its order: 3 + 100 = 103.
    display.layerOffsetRef.value = new CarSpritesDisplay.LayerOffset(SRSortingLayers.Foreground, 100);
    Assert.Equal(SRSortingLayers.Foreground.id, paint.sortingLayerID);
    Assert.Equal(103, paint.sortingOrder);

    // Hiding removes the icon and the spinner; showing again loads the icon anew within two
    // frames.
    display.showCarSprite.value = false;
    EngineLoop.frame();
    Assert.False(display.GetComponentInChildren<CarSprites>() || spinner.activeSelf);
    display.showCarSprite.value = true;
    EngineLoop.frames(2);
    Assert.True(display.GetComponentInChildren<CarSprites>() && !spinner.activeSelf);
  }

  [Fact]
  public void theTimedUnlockPanelCountsDownToTheNextCarAndThenOffersTapToUnlock() {
    var panel = Prefabs.scene<CarUnlockBinding>();
    panel.gameObject.SetActive(false);
    // An unlock two hours ahead; the price function turns the remaining time into whole minutes.
    var model = CarsSkinModel.a(new TLPIAB(F.none<TLPIAB.InitData>(), F.none<SweetPricingInitialized>()), carBinding("car.red", "Red Racer"));
    var unlockOn = RxRef.a(F.some(DateTime.Now.AddHours(2)));
    var ads = RxRef.a(true);
    var init = new CarUnlockBinding.Init(
      panel, RxRef.a(F.some(model)), unlockOn, ads, d => (int) d.toTimeSpan.TotalMinutes,
      F.none<CarSelectScreen.GreedyGameCarSelectData>()
    );
    Func<string, string> text = field => get<Text>(panel, field).text;
    // Some milliseconds pass before the read, so 2 h shows as 1 h 59 min and the price as 119.
    Assert.Equal("NEW CAR IN:", text("newCarInTextField"));
    Assert.Equal("1 h 59 min", text("carCooldownText"));
    Assert.Equal("119", text("coinUnlockText"));
    Assert.True(init.buyWithCoins.gameObject.activeSelf);
    Assert.True(init.watchVideo.gameObject.activeSelf);
    // Turning ads off hides the video button.
    ads.value = false;
    Assert.False(init.watchVideo.gameObject.activeSelf);

    // Set 150 ms ahead, the panel shows zero time at once. After 200 ms have passed and the panel
    // has run about a second, it reads READY! with the car's title and hides the coin button.
    unlockOn.value = F.some(DateTime.Now.AddMilliseconds(150));
    Assert.Equal("0 min 0 s", text("carCooldownText"));
    panel.gameObject.SetActive(true);
    Thread.Sleep(200);
    EngineLoop.runFor(1.05f);
    Assert.Equal("READY!", text("newCarInTextField"));
    Assert.Equal("Red Racer", text("carCooldownText"));
    Assert.False(init.buyWithCoins.gameObject.activeSelf);
    var clicks = 0;
    init.unlockClicked.subscribe(_ => clicks++);
    // The tap-to-unlock button is private; a click on it fires unlockClicked.
    var tapButton = get<Component>(panel, "_tapToUnlock");
    Assert.True(tapButton.gameObject.activeSelf);
    ExecuteEvents.Execute(tapButton.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
    Assert.Equal(1, clicks);
  }

  [Fact]
  public void levelScriptsReachThePlayersCarCameraWheelsPaintFadeAndHp() {
    var functions = add<CarFunctions>("script");
    functions.setCameraMove(false);
    functions.lockWheelPositions(true);
    var sprites = carLook("sprites");
    var original = material("paint");
    child<SpriteRenderer>(sprites, "paint").sharedMaterial = original;
    // Hp events are built inactive and activated once wired: now logs at once, and delayed passes
    // each change to later after 0.5 s.
    var events = new GameObject("hp events");
    events.SetActive(false);
    var now = events.AddComponent<HpLogged>();
    var later = add<HpLogged>("later");
    var delayed = events.AddComponent<CarEventOnHpChangeDelayed>();
    now.log = later.log = log;
    set(delayed, "events", new CarEventOnHpChange[] { later });
    set(delayed, "delaySeconds", 0.5f);
    set(events.AddComponent<CarEvents>(), "onHpChanged", new CarEventOnHpChange[] { now, delayed });
    events.SetActive(true);
    // A play screen with starting hp 3 and max 8, wearing these sprites.
    var level = PlayTests.play(Prefabs.asset<StandardPlayUI>(), Prefabs.asset<Car>(), world => {
      set(world, "_playerStartingHp", PlayTests.some<UnityOptionInt, int>(3));
      set(world, "_playerMaxHp", PlayTests.some<UnityOptionInt, int>(8));
    }, sprites);
    var car = level.car;

    // 5, then 5 + 10 capped at max 8. The immediate log holds 3 from the start, then 5 and 8, and
    // the delayed listener logs the same three after 0.5 s.
    functions.setHealth(5);
    functions.addHealth(10);
    Assert.Equal(8u, car.healthOpt.get.value);
    EngineLoop.runFor(0.6f);
    Assert.Equal(new[] { "hp events 3", "hp events 5", "hp events 8", "later 3", "later 5", "later 8" }, log);

    // Each call reaches the current level's car or camera state.
    functions.lockWheelPositions(true);
    Assert.True(car.wheelPositionsLocked);
    functions.setCameraMove(true);
    Assert.True(level.moveCamera);
    functions.setCameraZoom(7);
    Assert.Equal(F.some(7f), level.customCameraZoom);

    var paint = car.carSprites.GetComponentInChildren<SpriteRenderer>();
    functions.setMaterial(material("mud"));
    Assert.Equal("mud", paint.sharedMaterial.name);
    functions.restoreMaterial();
    Assert.Equal(original, paint.sharedMaterial);
    // Each fade takes 0.5 s; 0.6 s of frames takes the paint alpha to 0, then back to 1.
    functions.fadeOut(0.5f);
    EngineLoop.runFor(0.6f);
    Assert.Equal(0, paint.color.a, 2);
    functions.fadeIn(0.5f);
    EngineLoop.runFor(0.6f);
    Assert.Equal(1, paint.color.a, 2);

    // gameOver makes the car lose.
    functions.setDragonActive(false);
    functions.gameOver();
    Assert.True(car.lost);
  }

  [Fact]
  public void aSpeedPresetChangesHowTheCarDrivesUntilItsSnapshotIsPutBack() {
    var car = wheeled<Car>();
    var turbo = wheeled<Car>();
    turbo.forceRight = 300;
    car.init(true, noHp, noSkin, level1);
    drive(car, forward);
    // A snapshot of this car's speed settings is taken, then the turbo car's are copied in and one
    // step gives 6. With the snapshot back, the next step adds 2, as a fresh car does, for 8.
    var before = new CarSpeedParameters(car);
    new CarSpeedParameters(turbo).apply(car);
    steps(1);
    Assert.Equal(6, car.body.velocity.x, 3);
    before.apply(car);
    steps(1);
    Assert.Equal(8, car.body.velocity.x, 3);
  }

  [Fact]
  public void theSkaterKicksRidesGrindsJumpsAndFallsOverAfterAnObstacleUnlessInvulnerable() {
    var board = wheeled<SkateboardCar>();
    var rolling = child<AudioSource>(board, "rolling");
    rolling.clip = clip(1);
    set(board, "rollingSound", rolling);
    var sprites = carLook("skater");
    var moves = child<SkateboardAnimations>(sprites, "moves");
    set(moves, "skeletonAnimation", skeleton(moves));
    // AnimationData is a private nested type; each named field gets an item whose animation is
    // that name.
    var dataType = typeof(SkateboardAnimations).GetNestedType("AnimationData", BindingFlags.NonPublic);
    Func<string, object> move = name => {
      var data = Activator.CreateInstance(dataType, true);
      set(data, "animation", name);
      return data;
    };
    foreach (var name in new[] { "jump", "fall", "ride", "railing", "kick", "idle", "knockDown", "standUp", "afterHitSway" })
      set(moves, name + "Animation", move(name));
    var tricks = Array.CreateInstance(dataType, 1);
    tricks.SetValue(move("trick"), 0);
    set(moves, "trickAnimations", tricks);
    var sparks = child<RCTurboParticles>(moves, "sparks");
    set(sparks, "particles", new ParticleSystem[0]);
    set(moves, "invulnerabilityParticles", sparks);
    sprites.carAnimations = new CarAnimationBase[] { moves };
    board.init(true, noHp, skin(sprites), level1);
    var go = RxRef.a(false);
    var invulnerable = RxRef.a(false);
    // go, invulnerable and the board's railing, hit and velocity streams drive the states read
    // below.
    var skater = new SkateboardAnimations.Init(
      board.carSprites.GetComponentInChildren<SkateboardAnimations>(), go, board.isRailing, board.obstacleHit,
      board.carVelocity, invulnerable
    );
    Func<SkateboardAnimState> state = () => skater.animState.value;
    var driver = drive(board);
    BoxCollider2D street = ground("street"), rail = ground("rail"), bin = ground("bin");
    rail.tag = "Rail";
    Action onStreet = () => { contact(board.leftWheel, street); contact(board.rightWheel, street); };

    // Idle until go is set; go plus forward makes it kick, and after 60 steps on the street it
    // rides.
    steps(1, onStreet);
    Assert.Equal(SkateboardAnimState.Idle, state());
    go.value = true;
    driver.mode = forward;
    steps(1, onStreet);
    Assert.Equal(SkateboardAnimState.Kicking, state());
    Assert.Equal("kick", board.carSprites.GetComponentInChildren<SkeletonAnimation>().AnimationName);
    go.value = false;
    driver.mode = nothing;
    steps(60, onStreet);
    Assert.Equal(SkateboardAnimState.Riding, state());
    // Contact with a Rail-tagged ground means railing; rising with no contact for 3 steps means
    // jumping.
    steps(1, () => { contact(board.leftWheel, rail); contact(board.rightWheel, rail); });
    Assert.Equal(SkateboardAnimState.Railing, state());
    board.body.velocity = new Vector2(5, 5);
    steps(3);
    Assert.Equal(SkateboardAnimState.Jumping, state());

    board.body.velocity = new Vector2(5, 0);
    steps(1, onStreet);
    // A hit on the bin sways first, knocks down after 30 steps, stands up after 80 more and rides
    // after another 30.
    hit(board.body, bin);
    steps(1, onStreet);
    Assert.Equal(SkateboardAnimState.AfterHitSway, state());
    steps(30, onStreet);
    Assert.Equal(SkateboardAnimState.KnockedDown, state());
    steps(80, onStreet);
    Assert.Equal(SkateboardAnimState.StandingUp, state());
    steps(30, onStreet);
    Assert.Equal(SkateboardAnimState.Riding, state());

    // While invulnerable, the same hit leaves it riding.
    invulnerable.value = true;
    board.setInvulnerabilityState(true);
    hit(board.body, bin);
    steps(40, onStreet);
    Assert.Equal(SkateboardAnimState.Riding, state());
    // Moving from idle to riding starts the rolling sound; pausing stops it.
    board.soundControl(SkateboardAnimState.Idle, SkateboardAnimState.Riding);
    Assert.True(rolling.isPlaying);
    board.pauseSounds(true);
    Assert.False(rolling.isPlaying);
  }
}

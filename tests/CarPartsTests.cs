/*
 * Checks car parts one at a time against the engine loop, with no play screen. Each test builds
 * the objects a part needs and fills private fields with set. It then sends trigger and collision
 * messages by hand or runs frames, and asserts on positions, velocities, active flags and the
 * shared log. Code events made with code write their object's name to log, so a test can assert
 * which events fired and in what order. Helpers place colliders on chosen layers and deliver
 * contacts directly, so a part's response depends only on what the test sends.
 */
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.Cars;
using Assets.Code.Pony;
using Assets.Code.Transformers;
using Assets.Code.Utils;
using Assets.modules.code_events.Events;
using AdvancedInspector;
using Code.AssetSwappers;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.unity_serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The car parts that need no play screen: weapons, physics helpers, asset swaps, trail and button feel.</summary>
public class CarPartsTests : EngineTest {
  /// <summary>
  /// Names of fired code events in firing order; xUnit builds the class anew for each test, so
  /// every test starts with an empty list.
  /// </summary>
  readonly List<string> log = new List<string>();

  /// <summary>
  /// Code event that appends its object's name to whatever list it is given, which code points at
  /// log.
  /// </summary>
  class Logged : CodeEvent {
    public List<string> log;
    public override void onEvent() => log.Add(name);
  }

  /// <summary>
  /// Wraps one Logged event, named label and writing to log, in the array form that event fields
  /// such as onHit take.
  /// </summary>
  CodeEvent[] code(string label) {
    var e = add<Logged>(label);
    e.log = log;
    return new CodeEvent[] { e };
  }

  /// <summary>
  /// Adds T on a new object placed at position on layer; layer 0 is the default, so callers pass a
  /// layer only where a part filters by it.
  /// </summary>
  static T at<T>(string name, Vector3 position, int layer = 0) where T : Component {
    var c = add<T>(name);
    c.transform.position = position;
    c.gameObject.layer = layer;
    return c;
  }

  /// <summary>
  /// Delivers one stay contact at point with an upward normal straight to the component's object,
  /// so the part sees ground contact without any physics step producing it.
  /// </summary>
  static void contact(Component c, Collider2D other, Vector2 point) =>
    EngineLoop.send(c.gameObject, "OnCollisionStay2D", new Collision2D(other, Vector2.zero, new ContactPoint2D(point, Vector2.up)));

  /// <summary>
  /// A box collider tagged Enemy carrying a Target whose onHit and onDestroy events log
  /// "&lt;name&gt; hit" and "&lt;name&gt; destroyed".
  /// </summary>
  Target target(string name, Vector3 position) {
    var t = at<BoxCollider2D>(name, position).gameObject.AddComponent<Target>();
    t.tag = "Enemy";
    set(t, "onHit", code(name + " hit"));
    set(t, "onDestroy", code(name + " destroyed"));
    return t;
  }

  [Fact]
  public void aHomingShotFliesToTheClosestTaggedTargetInTheAreaAndHitsIt() {
    // TargetAreaCollider follows this body's trigger messages, which the test sends by hand below.
    var area = add<Rigidbody2D>("area");
    var targets = new TargetAreaCollider(area, "Enemy");
    Target near = target("near", new Vector3(3, 0)), far = target("far", new Vector3(8.1f, 0));
    // The rock has a Target but no Enemy tag, so it is left out although at x 1 it lies closest to
    // the origin.
    var rock = at<BoxCollider2D>("rock", new Vector3(1, 0));
    rock.gameObject.AddComponent<Target>();
    foreach (var c in new Component[] { far, near, rock })
      EngineLoop.send(area.gameObject, "OnTriggerEnter2D", c.GetComponent<Collider2D>());
    // near at distance 3 beats far at 8.1; once near exits the area, far is the only candidate
    // left.
    Assert.Equal(near, targets.closestTarget(Vector3.zero).get);
    EngineLoop.send(area.gameObject, "OnTriggerExit2D", near.GetComponent<Collider2D>());
    Assert.Equal(far, targets.closestTarget(Vector3.zero).get);

    var shot = add<SeekingProjectileMovement>("shot");
    set(shot, "projectileImage", new GameObject("image").transform);
    set(shot, "speed", 10);
    set(shot, "selfDestroyDelay", 5f);
    set(shot, "onHitCodeEvent", code("shot hit"));
    // The shot seeks the far target from the origin. Speed 10 over 0.5 s puts it at x 5, still
    // short of 8.1, and the second half second carries it past, so the hit lands only then.
    var init = new SeekingProjectileMovement.Init(shot, new Either<Target, Vector3>(far), Vector3.zero);
    var hits = 0;
    // Destroying the shot inside onHit stops it from hitting again, which keeps hits at 1.
    init.onHit += () => { hits++; Object.Destroy(shot.gameObject); };
    EngineLoop.runFor(0.5f);
    Assert.Equal(5, shot.transform.position.x, 1);
    Assert.Equal(0, hits);
    EngineLoop.runFor(0.5f);
    Assert.Equal(1, hits);
    // A hit runs the target's hit event, then its destroy event, then the shot's own event.
    Assert.Equal(new[] { "far hit", "far destroyed", "shot hit" }, log);
  }

  [Fact]
  public void aTeleportMovesACarBodyThatEntersItAndSetsItsVelocities() {
    var teleport = add<CarTeleport>("teleport");
    var exit = new GameObject("exit").transform;
    exit.position = new Vector3(50, 7);
    set(teleport, "target", exit);
    // An option holding (3, 0), filled through its private fields; the teleport gives this
    // velocity after moving a body.
    var velocity = new UnityOptionVector2();
    set(velocity, "_isSome", true);
    set(velocity, "_value", new Vector2(3, 0));
    set(teleport, "setVelocityTo", velocity);
    var body = at<Rigidbody2D>("body", Vector3.zero, SRLayers.Body);
    var bodyCollider = body.gameObject.AddComponent<BoxCollider2D>();
    var wheel = add<Rigidbody2D>("wheel");
    wheel.transform.SetParent(body.transform);

    // A collider off the Body layer is ignored. The body's own collider moves the car to the exit
    // at (50, 7) and sets the child wheel's velocity to (3, 0).
    EngineLoop.send(teleport.gameObject, "OnTriggerEnter2D", at<BoxCollider2D>("coin", Vector3.zero));
    Assert.Equal(Vector3.zero, body.transform.position);
    EngineLoop.send(teleport.gameObject, "OnTriggerEnter2D", bodyCollider);
    Assert.Equal(new Vector3(50, 7), body.transform.position);
    Assert.Equal(new Vector2(3, 0), wheel.velocity);
  }

  [Fact]
  public void touchingEnemiesForSomeFramesDropsTheFloatersUntilTheTriggersAreClear() {
    var disabler = add<CollisionWithEnemyDisabler>("car");
    disabler.body = at<BoxCollider2D>("body", Vector3.zero).gameObject.AddComponent<Rigidbody2D>();
    disabler.triggers = at<BoxCollider2D>("triggers", Vector3.zero).gameObject.AddComponent<Rigidbody2D>();
    // The triggers start inactive; the asserts show the disabler turns them on while the floaters
    // are off, and off again when the floaters return.
    disabler.triggers.gameObject.SetActive(false);
    disabler.floaters = new GameObject("floaters");
    disabler.collisionFrames = 3;
    disabler.disabledFrames = 5;
    // An enemy-layer collider overlaps the body from the start. With collisionFrames 3, two frames
    // of contact leave the floaters on and the third turns them off.
    var enemy = at<BoxCollider2D>("enemy", Vector3.zero, SRLayers.Enemy);

    EngineLoop.frames(2, 0.02f);
    Assert.True(disabler.floaters.activeSelf);
    EngineLoop.frame(0.02f);
    Assert.False(disabler.floaters.activeSelf);
    Assert.True(disabler.triggers.gameObject.activeSelf);
    // disabledFrames is 5, yet after six more frames the floaters stay off because the enemy still
    // overlaps. Moving it away lets the next frame restore them.
    EngineLoop.frames(6, 0.02f);
    Assert.False(disabler.floaters.activeSelf);
    enemy.transform.position = new Vector3(100, 0);
    EngineLoop.frame(0.02f);
    Assert.True(disabler.floaters.activeSelf);
    Assert.False(disabler.triggers.gameObject.activeSelf);
  }

  [Fact]
  public void theSuspensionRayPushesTheBodyUpNearTheGroundOnly() {
    var body = add<Rigidbody2D>("car");
    set(body.gameObject.AddComponent<PullToGroundWithSuspension>(), "rigidbody", body);
    // Terrain-layer ground 1 unit below the body; a single 0.02 s step leaves an upward velocity
    // of 0.5.
    var ground = at<BoxCollider2D>("ground", new Vector3(0, -1), SRLayers.Terrain);
    ground.size = new Vector2(10, 1);

    EngineLoop.frame(0.02f);
    Assert.Equal(0.5f, body.velocity.y, 3);
    // With the ground 20 units down, a second step adds no push and the velocity stays at 0.5.
    ground.transform.position = new Vector3(0, -20);
    EngineLoop.frame(0.02f);
    Assert.Equal(0.5f, body.velocity.y, 3);
  }

  [Fact]
  public void theCargoIsDeliveredOnlyWhileATaggedColliderIsInTheCheckCircle() {
    var checker = add<CargoDeliveryChecker>("truck");
    set(checker, "checkCenter", checker.transform);
    set(checker, "checkRadius", 2f);
    set(checker, "cargoTag", "Cargo");
    // The crate is 1 unit from the check centre, inside radius 2, but counts only once tagged
    // Cargo; moved to 5 units it is outside. The answer changes between reads with no frame run.
    var crate = at<BoxCollider2D>("crate", new Vector3(1, 0));
    Assert.False(checker.hasCargo);
    crate.tag = "Cargo";
    Assert.True(checker.hasCargo);
    crate.transform.position = new Vector3(5, 0);
    Assert.False(checker.hasCargo);
  }

  [Fact]
  public void wheelDustFollowsTheGroundContactAndTheWheelSpeedAndStopsInTheAir() {
    var wheel = add<Rigidbody2D>("wheel");
    var joint = wheel.gameObject.AddComponent<HingeJoint2D>();
    joint.connectedBody = add<Rigidbody2D>("body");
    var holder = new GameObject("dust");
    // The holder stays inactive until every field is set, so the component starts with its
    // references in place.
    holder.SetActive(false);
    var dust = holder.AddComponent<WheelParticles>();
    var particles = add<ParticleSystem>("particles");
    var parent = new GameObject("parent").transform;
    set(dust, "wheelJoint", joint);
    set(dust, "wheelParticles", particles);
    set(dust, "particlesInner", new GameObject("inner").transform);
    set(dust, "particlesParent", parent);
    dust.layerMask = SRLayers.Terrain.mask;
    dust.emmisionRate = 0.5f;
    holder.SetActive(true);
    wheel.angularVelocity = -360;
    var ground = at<BoxCollider2D>("ground", Vector3.zero, SRLayers.Terrain);
    // The wall is on the Enemy layer, outside layerMask, so touching it leaves emission off.
    var wall = at<BoxCollider2D>("wall", Vector3.zero, SRLayers.Enemy);

    EngineLoop.frame(0.02f);
    contact(wheel, wall, new Vector2(1, 1));
    EngineLoop.frame(0.02f);
    Assert.False(particles.emission.enabled);
    contact(wheel, ground, new Vector2(4, -1));
    EngineLoop.frame(0.02f);
    Assert.True(particles.emission.enabled);
    // Emission rate is the wheel's spin times emmisionRate, 360 × 0.5 = 180, and the emitter
    // parent moves to the contact point.
    Assert.Equal(180, particles.emission.rateOverTime.constant);
    Assert.Equal(new Vector2(4, -1), (Vector2) parent.position);
    // A frame with no contact stops the emission.
    EngineLoop.frame(0.02f);
    Assert.False(particles.emission.enabled);
  }

  /// <summary>
  /// Builds the object inactive so the SpriteRenderer and type are in place before the swap
  /// component starts; activating it runs the swap.
  /// </summary>
  T swap<T>(string type) where T : Component {
    var go = new GameObject(type);
    go.SetActive(false);
    go.AddComponent<SpriteRenderer>();
    set(go.AddComponent<T>(), "type", type);
    go.SetActive(true);
    return go.GetComponent<T>();
  }

  [Fact]
  public void assetSwapsPickFromTheLevelPartsListUnderTheirType() {
    var part = ScriptableObject.CreateInstance<WorldBindingLevelPart>();
    var sprites = new[] { Prefabs.blankSprite, Prefabs.blankSprite };
    part.assetSwapSprites.Add("tree", new WorldBindingLevelPart.SpriteArray { array = sprites });
    part.assetSwapPrefabs.Add("house", new WorldBindingLevelPart.PrefabArray { array = new[] { new GameObject("hut") } });
    set(add<Level>("level"), "_worldBindingLp", part);

    // The swaps read the Level's parts list, so the Level holding it is set up before any swap
    // object activates.
    Assert.Contains(swap<SpriteSwap>("tree").GetComponent<SpriteRenderer>().sprite, sprites);
    var spot = swap<PrefabSwap>("house");
    spot.transform.position = new Vector3(9, 9);
    Assert.Equal("hut(Clone)", spot.transform.GetChild(0).name);
    Assert.Equal(new Vector3(9, 9), spot.transform.GetChild(0).position);
    // A type with no entry in the list leaves the sprite unset.
    Assert.Null(swap<SpriteSwap>("bush").GetComponent<SpriteRenderer>().sprite);
  }

  [Fact]
  public void thePonyTrailWidensWithSpeedAndNarrowsWhenStill() {
    var pony = new GameObject("pony");
    pony.SetActive(false);
    var sizer = pony.AddComponent<PonyTrailSizer>();
    sizer.trail = pony.AddComponent<TrailRenderer>();
    sizer.trailWidthRange = new RangeFloat(1, 3);
    sizer.maxMoveSpeed = 10;
    sizer.changeSpeed = 60;
    pony.SetActive(true);

    // Each frame moves 10/60 units, a speed of 10 at sixty frames a second, equal to maxMoveSpeed,
    // so the start width reaches the top of the 1 to 3 range. One still frame takes the end width
    // to 1.
    for (var i = 0; i < 3; i++) {
      pony.transform.position += new Vector3(10 / 60f, 0);
      EngineLoop.frame();
    }
    Assert.Equal(3, sizer.trail.startWidth, 2);
    EngineLoop.frame();
    Assert.Equal(1, sizer.trail.endWidth, 2);
  }

  [Fact]
  public void aPressedButtonShrinksUntilReleasedUnlessDisabled() {
    var button = add<UIDownScale>("button");
    var press = new PointerEventData(null);
    ExecuteEvents.Execute(button.gameObject, press, ExecuteEvents.pointerDownHandler);
    Assert.Equal(0.9f, button.transform.localScale.x, 3);
    // pointerUp is called directly rather than through the event system; it puts the scale back to
    // 1.
    button.pointerUp();
    Assert.Equal(1, button.transform.localScale.x, 3);
    // A disabled component ignores the press.
    button.enabled = false;
    ExecuteEvents.Execute(button.gameObject, press, ExecuteEvents.pointerDownHandler);
    Assert.Equal(1, button.transform.localScale.x, 3);
  }
}

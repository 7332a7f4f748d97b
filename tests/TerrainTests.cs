/*
 * Tests drive terrain generators through the engine's frame loop and compare spawned objects'
 * world positions, sampled heights and hinge links with fixed expected values. Private generator
 * fields are set by name through the test base's set helper before the frame runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TerrainTests : EngineTest {
  [Fact]
  public void hillCoinsLieOnTheHillAtTheirSpacing() {
    var hill = add<HillGenerator>("hill");
    hill.vars = new[] { new Vector3(1, 0.3f, 2) };
    hill.scale = new Vector2(10, 5);
    hill.size = 3;
    hill.coinPrefab = new GameObject("coin");
    hill.coinOffset = 1;
    hill.coinInterval = 8;
    hill.coinSpacing = 2;
    hill.coinCount = 2;
    // A second hill with an empty vars array runs in the same frame; the assertions expect exactly
    // six coin clones in total.
    add<HillGenerator>("bare hill").vars = new Vector3[0];

    // Running the frame in a task with a 10-second wait makes a generator that never finishes fail
    // the test instead of hanging it.
    Assert.True(System.Threading.Tasks.Task.Run(() => EngineLoop.frame()).Wait(10000));

    var coins = Object.FindObjectsOfType<Transform>().Where(t => t.name == "coin(Clone)").Select(t => t.position).ToList();
    // The expected x values come in pairs two units apart, in line with coinCount 2 and
    // coinSpacing 2.
    Assert.Equal(new[] { 8f, 10f, 20f, 22f, 32f, 34f }, coins.Select(c => c.x));
    Assert.Equal(new[] { 5.86, 6.156, 5.641, 4.247, 0.67, -0.238 }, coins.Select(c => Math.Round(c.y, 3)));
  }

  [Fact]
  public void sinusHillSegmentsFollowTheHeightFunctionAndCoinsAreLaidAheadOfTheCamera() {
    var hill = add<HillGeneratorSinus>("hill");
    hill.scale = new Vector2(2, 3);
    hill.vars = new[] {
      new HillGeneratorSinus.SinusData { sinScale = 1, sinMult = 1, perlinScale = 1, perlinMult = 0.5f, totalMult = 4, enabled = true },
      new HillGeneratorSinus.SinusData { sinScale = 5, sinMult = 9, totalMult = 9, enabled = false }
    };

    var points = new List<Vector2>();
    // Sampling from 0 to 10 with step 1 is expected to give thirteen heights; the second entry is
    // disabled despite its large multipliers.
    hill.generateSegment(points, 0, 10, 1);
    Assert.Equal(
      new[] { 36.241, 12, 20.288, 22.098, 24.661, 22.912, 17.71, 13.693, 7.208, 2.918, 0.264, 0.493, 3.971 },
      points.Select(p => Math.Round(p.y, 3))
    );

    var camera = add<Camera>("camera");
    // The tag lets Camera.main return this camera during the frame.
    camera.tag = "MainCamera";
    var coins = add<HillCoins>("coins");
    coins.generator = hill;
    coins.coinPrefab = new GameObject("coin");
    coins.count = 3;
    EngineLoop.frame(0.02f);
    var laid = Object.FindObjectsOfType<Transform>().Where(t => t.name == "coin(Clone)").Select(t => t.position).ToList();
    // Three coins ten units apart match count 3.
    Assert.Equal(new[] { 110f, 120f, 130f }, laid.Select(c => c.x));
    Assert.Equal(new[] { 10.003, 18.342, 31.922 }, laid.Select(c => Math.Round(c.y, 3)));
  }

  [Fact]
  public void aBridgeHangsItsPlanksOnHingesFromStartToEnd() {
    var parent = new GameObject("bridge").transform;
    var plank = add<Rigidbody2D>("plank");
    plank.transform.SetParent(parent);
    var start = add<Rigidbody2D>("start");
    start.transform.position = new Vector3(-5, 0);
    var startPoint = new GameObject("start point").transform;
    startPoint.position = new Vector3(-4, 1);
    var endPoint = new GameObject("end point").transform;
    endPoint.position = new Vector3(4, 1);
    var bridge = add<BridgeGenerator>("generator");
    set(bridge, "segments", 3);
    set(bridge, "startPoint", startPoint);
    set(bridge, "endPoint", endPoint);
    set(bridge, "body", plank);
    // The start option is filled with the start body; the end option stays empty.
    var startObject = new com.beltelor.ObroVia.unity_serialization.UnityOptionRigidbody2D();
    set(startObject, "_isSome", true);
    set(startObject, "_value", start);
    set(bridge, "startObject", startObject);
    set(bridge, "endObject", new com.beltelor.ObroVia.unity_serialization.UnityOptionRigidbody2D());

    EngineLoop.frame();

    var planks = parent.GetComponentsInChildren<Rigidbody2D>();
    // The original plank is one of the three, so the generator is expected to add two more under
    // the same parent.
    Assert.Equal(3, planks.Length);
    var first = planks.Single(p => p.GetComponent<HingeJoint2D>().connectedBody == start).GetComponent<HingeJoint2D>();
    // Start point (-4, 1) relative to the start body at (-5, 0) gives (1, 1).
    Assert.Equal(new Vector2(1, 1), first.connectedAnchor);
    Assert.Equal(new Vector2(-1, 0), first.anchor);
    var second = planks.Single(p => p.GetComponent<HingeJoint2D>().connectedBody == first.GetComponent<Rigidbody2D>());
    var last = planks.Single(p => p.GetComponent<HingeJoint2D>().connectedBody == second);
    Assert.Same(plank, last);
    var toEnd = last.GetComponents<HingeJoint2D>()[1];
    Assert.Null(toEnd.connectedBody);
    // With no end body, the second hinge anchors to the end point's world position.
    Assert.Equal(new Vector2(4, 1), toEnd.connectedAnchor);
  }
}

/*
 * Draws guide lines that show where the left and right edges of a 4:3 frame and a 16:9 frame fall,
 * for the orthographic camera on the same object. Awake creates a parent object in front of the
 * camera and builds a pair of LineRenderers for each aspect entry. It also stores each pair's
 * frame size in withBounds. Each frame, Update re-centres every pair on the parent's world
 * position, so the lines follow the camera. Awake must run first, because Update reads lineParent
 * and withBounds.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Utils {
  public class AspectRatioLineDrawer : MonoBehaviour,
  com.beltelor.LORVARELLib.Components.Interfaces.IMB_Update,
  com.beltelor.LORVARELLib.Components.Interfaces.IMB_Awake {
    Transform lineParent;

    readonly ImmutableArray<LineDrawData> drawData = ImmutableArray.Create(
      new LineDrawData(new AspectData(4,3), Color.blue, 0.03f),
      new LineDrawData(new AspectData(16,9), Color.red, 0.03f)
    );

    const int lineCount = 2;
    readonly List<BoundData> withBounds = new List<BoundData>();

    struct LineDrawData {
      public readonly Color color;
      public readonly float thickness;
      public readonly AspectData aspect;

      public LineDrawData(AspectData aspect, Color color, float thickness) {
        this.aspect = aspect;
        this.color = color;
        this.thickness = thickness;
      }
    }

    struct BoundData {
      public readonly Vector3 bounds;
      public readonly LineRenderer[] lines;

      public BoundData(Vector3 bounds, LineRenderer[] lines) {
        this.bounds = bounds;
        this.lines = lines;
      }
    }

    struct AspectData {
      public readonly int w, h;
      public readonly float ratio;

      public AspectData(int width, int height) {
        w = width;
        h = height;
        ratio = (float) w / h;
      }
    }

    public void Awake() {
      var cameraC = transform.GetComponent<Camera>();

      lineParent = new GameObject("Debug aspect ratio").transform;
      lineParent.gameObject.layer = (int) SRLayers.UI;
      lineParent.SetParent(cameraC.transform);
      // The parent sits along the camera's forward axis, at a depth of half the distance between
      // the near and far clip planes.
      lineParent.localPosition = Vector3.forward * ((cameraC.farClipPlane - cameraC.nearClipPlane) / 2);

      var lineMaterial = new Material(Shader.Find("Particles/Alpha Blended Premultiply"));

      // Orthographic size is half the view height, so doubling it gives the full height that every
      // frame shares.
      var cameraSize = 2 * cameraC.orthographicSize;

      foreach (var data in drawData) {
        var lines = new LineRenderer[lineCount];
        for (var i = 0; i < lineCount; i++) {
          var line = new GameObject($"Line {data.aspect.w}:{data.aspect.h} {i}").AddComponent<LineRenderer>();
          line.transform.SetParent(lineParent, false);
          line.gameObject.layer = (int) SRLayers.UI;
          line.startColor = line.endColor = data.color;
          line.material = lineMaterial;
          line.startWidth = line.endWidth = data.thickness;
          lines[i] = line;
        }

        // Width is the height times the ratio: with orthographicSize 5 the height is 10, so a 16:9
        // frame is about 17.78 wide, and z stays 0.
        var bounds = new Vector3(cameraSize * data.aspect.ratio, cameraSize);
        withBounds.Add(new BoundData(bounds, lines));
      }
    }

    public void Update() {
      foreach (var boundData in withBounds) {
        debugDrawSideBounds(new Bounds(lineParent.position, boundData.bounds), boundData.lines);
      }
    }

    static void debugDrawSideBounds(Bounds bounds, LineRenderer[] lines) {
      var center = bounds.center;
      var extent = bounds.extents;
      var extent2 = new Vector3(extent.x, -extent.y, extent.z);
      setLinePos(lines.get(0), center + extent, center + extent2);
      setLinePos(lines.get(1), center - extent, center - extent2);
    }

    /// <summary>
    /// lines.get yields an Option, and the positions are written only when it holds a renderer.
    /// </summary>
    static void setLinePos(Option<LineRenderer> lineOpt, Vector3 start, Vector3 end) {
      foreach (var line in lineOpt) {
        line.SetPosition(0, start);
        line.SetPosition(1, end);
      }
    }
  }
}

/*
 * Rebuilds a set of Ferr2D path terrains from one shared list of points. setDirty flags every
 * terrain; regenerateBackgrounds then rebuilds at most one flagged terrain per call, or every
 * terrain when forced. Each rebuild replaces the path with two lead-in points, the input points
 * subdivided into steps no longer than lastPartOffset, and two lead-out points. It then sets the
 * fill depth below the car and builds the mesh.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code.Endless {
  /**
   * This component generates and regenerates the background terrain.
   *
   * It needs to be generated from the same packet of points that our car
   * height can be calculated from.
   */
  public class BlockLevelBackgroundTerrains : MonoBehaviour, IMB_Awake {
    [SerializeField] private Ferr2DT_PathTerrain[] backgroundTerrains;
    
    private bool[] dirty;

    public void Awake() {
      // Starts all false and matches backgroundTerrains in length, so nothing rebuilds until
      // setDirty or force.
      dirty = backgroundTerrains.map(_ => false);
    }

    public void setDirty() {
      for (int i = 0; i < dirty.Length; i++) {
        dirty[i] = true;   
      }
    }

    // Returns true when background mesh was generated and we can exit update loop
    public bool regenerateBackgrounds(List<Vector3> points, Vector2 carPos, bool force) {
      for (int i = 0; i < dirty.Length; i++) {
        if (!dirty[i] && !force) continue;
        dirty[i] = false;
        generateBackground(points, carPos, backgroundTerrains[i]);

        // Without force, returning after the first rebuild spreads the work across calls. With
        // force, the loop rebuilds every terrain and returns false.
        if (!force) return true;
      }
      return false;
    }
    
    [SerializeField] private float lastPartOffset = 100f;
    [SerializeField] private float fillY = 300;

    private void generateBackground(
      List<Vector3> points, Vector2 carPos,
      Ferr2DT_PathTerrain backgroundTerrain
    ) {
      if (points.Count < 1) return;
      var backgroundVertices = backgroundTerrain.Path.pathVerts;
      backgroundVertices.Clear();
      System.Action<Vector2> addVert = delegate(Vector2 vert) {
        if (backgroundVertices.Count == 0) backgroundVertices.Add(vert);
        else {
          var last = backgroundVertices.Last();
          var dist = Vector2.Distance(last, vert);
          var dir = (vert - last).normalized;
          // Example: distance 250 with lastPartOffset 100 gives 3 parts, adding points at 83.3,
          // 166.7 and 250 along the segment. A zero distance adds no duplicate.
          var relativeOffset = Mathf.CeilToInt(dist / lastPartOffset);
          for (int part = 1; part <= relativeOffset; part++) {
            var newVert = last + dir * dist * part / relativeOffset; 
            backgroundVertices.Add(newVert);  
          }
        }
      };
      for (int i = 0; i < points.Count; i++) {
        var p = points[i];

        if (i == 0) {
          for (int j = 2; j >= 1; j--)
            backgroundVertices.Add(p - new Vector3(lastPartOffset * j, 0, 0));
        }
        addVert(p);
        if (i == points.Count - 1)
          for (int j = 1; j <= 2; j++)
            backgroundVertices.Add(p + new Vector3(lastPartOffset * j, 0, 0));
      }

      // The fill bottom sits fillY units below the car's current height.
      backgroundTerrain.fillY = carPos.y - fillY;
      backgroundTerrain.Build(false);
    }
  }
}

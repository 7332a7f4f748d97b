// Stand-in for the Ferr2D terrain plug-in: paths and path terrains hold what is set; meshes are not built.
using System.Collections.Generic;
using UnityEngine;

public class Ferr2DT_TerrainMaterial : ScriptableObject { }

public class Ferr2D_Path : MonoBehaviour {
  public List<Vector2> pathVerts = new List<Vector2>();

  public static Vector2 HermiteGetPt(List<Vector2> points, int index, float percentage) {
    var last = points.Count - 1;
    Vector2 p0 = points[Mathf.Clamp(index - 1, 0, last)], p1 = points[index];
    Vector2 p2 = points[Mathf.Clamp(index + 1, 0, last)], p3 = points[Mathf.Clamp(index + 2, 0, last)];
    return new Vector2(hermite(p0.x, p1.x, p2.x, p3.x, percentage), hermite(p0.y, p1.y, p2.y, p3.y, percentage));
  }

  static float hermite(float v0, float v1, float v2, float v3, float t) {
    float t2 = t * t, t3 = t2 * t;
    float m1 = (v2 - v0) / 2, m2 = (v3 - v1) / 2;
    return (2 * t3 - 3 * t2 + 1) * v1 + (t3 - 2 * t2 + t) * m1 + (t3 - t2) * m2 + (-2 * t3 + 3 * t2) * v2;
  }
}

[RequireComponent(typeof(Ferr2D_Path))]
public class Ferr2DT_PathTerrain : MonoBehaviour {
  public bool createCollider = true;
  public float fillY;
  public Color vertexColor = Color.white;
  [SerializeField] Ferr2DT_TerrainMaterial terrainMaterial;

  public Ferr2D_Path Path => GetComponent<Ferr2D_Path>();

  public Ferr2DT_TerrainMaterial TerrainMaterial {
    get { return terrainMaterial; }
    set { ForceMaterial(value, true); }
  }

  public void ForceMaterial(Ferr2DT_TerrainMaterial material, bool forceUpdate = false, bool recreate = true) {
    if (terrainMaterial == material && !forceUpdate) return;
    terrainMaterial = material;
    if (recreate) Build(true);
  }

  /// <summary>
  /// Does nothing in this stub, so no mesh or collider is ever built, unlike Ferr2D.
  /// </summary>
  public void Build(bool fullBuild) { }
}

/*
 * Procedurally builds a mesh spanning an ordered set of Ferr2D paths. It samples each path at
 * equal fractions of its length and fills between neighbouring paths with segmentsZ rows whose
 * height follows curveZ. generate runs once per enable through init and assigns the mesh to the
 * MeshFilter. OnDisable destroys the mesh and clears the cached data, so the next enable rebuilds
 * it. normalizedToGlobal reuses the cached per-path lengths to map a normalized point onto the
 * same surface.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

namespace Assets.Code.Utils {
  [RequireComponent(typeof(MeshFilter))]
  [ExecuteInEditMode]
  public class WavyMeshGenerator : MonoBehaviour, IMB_OnEnable, IMB_OnDisable {
    public float intervalX = 1;
    public int segmentsZ = 5;
    public Vector2 textureScale = Vector2.one;
    public AnimationCurve curveZ = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public Ferr2D_Path[] lines;
    public float angleThreshold = 5.0f;

    private List<Vector3> nodes;
    private List<Vector2> uvs;
    private List<int> triangles;
    /// <summary>
    /// For each path, the cumulative vertex distances divided by that path's total length, running
    /// from 0 to just over 1. They are built in generate and searched by getPoint.
    /// </summary>
    private float[][] lengths;
    private bool inited;
    private Mesh mesh;

    public void OnEnable() {
      init();
    }

    public void OnDisable() {
      // Destroy is not allowed in edit mode, so the editor path uses DestroyImmediate. The mesh is
      // hidden and never saved, so nothing else releases it.
      if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh);
      // Make sure we have to re-generate the mesh.
      nodes = null;
      uvs = null;
      triangles = null;
      lengths = null;
      inited = false;
    }

    private void init() {
      if (inited) return;
      inited = true;
      generate();
    }

    private void generate() {
      var mf = GetComponent<MeshFilter>();
      if (lines.Length < 2) return;

      nodes = new List<Vector3>();
      uvs = new List<Vector2>();
      triangles = new List<int>();

      // Texture u and the column count come from the straight-line length of the first path only.
      // E.g. length 10 with intervalX 1 gives 12 intervals, so 13 columns.
      var len = calcLength(lines[0].pathVerts);

      var intervals = Mathf.CeilToInt(len / intervalX) + 2;

      lengths = new float[lines.Length][];
      for (int linesI = 0; linesI < lines.Length; linesI++) {
        var verts = lines[linesI].pathVerts;
        var ls = lengths[linesI] = new float[verts.Count];
        float totalLen = 0;
        ls[0] = 0;
        for (int i = 0; i < verts.Count - 1; i++) {
          var currLen = Vector2.Distance(verts[i], verts[i + 1]);
          totalLen += currLen;
          ls[i + 1] = totalLen;
        }

        for (int i = 0; i < verts.Count; i++) ls[i] /= totalLen;
        // Normalizing leaves the last entry at 1; nudging it past 1 keeps t = 1 inside the final
        // segment. E.g. segment lengths 3 and 1 give [0, 0.75, 1.000001].
        ls[verts.Count - 1] = 1.000001f; // go a lil bit over the end.
      }

      var startZ = lines[0].transform.position.z;
      // Each column holds segmentsZ*(lines.Length-1)+1 vertices. Pairs after the first start at s
      // = 1, because s = 0 would repeat the previous pair's last vertex on the shared path.
      for (int i = 0; i <= intervals; i++) {
        var f = i / (float)intervals;
        for (int n = 0; n < lines.Length - 1; n++) {
          var p1 = lines[n].transform.TransformPoint(getPoint(lines[n].pathVerts, lengths[n], f));
          var p2 = lines[n + 1].transform.TransformPoint(getPoint(lines[n + 1].pathVerts, lengths[n + 1], f));
          for (int s = n == 0 ? 0 : 1; s <= segmentsZ; s++) {
            var f2 = s / (float)segmentsZ;
            // Only height follows curveZ; x and z are interpolated linearly between the two path
            // points.
            var y = Mathf.Lerp(p1.y, p2.y, curveZ.Evaluate(f2));
            var pos = Vector3.Lerp(p1, p2, f2);
            pos.y = y;

            nodes.Add(transform.InverseTransformPoint(pos));
            // u is distance along the first path scaled by textureScale.x; v is depth measured
            // from the first path's z.
            uvs.Add(new Vector2(
              len * textureScale.x * f,
              (pos.z - startZ) * textureScale.y
            ));
            // Let K be the vertices per column and c the new vertex. The quad is then (c-1-K, c-K,
            // c-1) and (c-K, c, c-1), joining this column to the previous one. E.g. two paths with
            // segmentsZ 5 give K = 6.
            if (i != 0 && s != 0) {
              makeQuad(triangles,
                nodes.Count - 2 - segmentsZ * (lines.Length - 1) - 1,
                nodes.Count - 2
              );
            }
          }
        }
      }

      mesh = new Mesh();
      mesh.vertices = nodes.ToArray();
      mesh.triangles = triangles.ToArray();
      mesh.uv = uvs.ToArray();
      mesh.RecalculateNormals();
      mesh.hideFlags = HideFlags.HideAndDontSave;

      mf.mesh = mesh;
    }

    /// <summary>
    /// Binary search for the segment i whose normalized range holds t; the fraction of t within
    /// that segment then feeds Ferr2D_Path.HermiteGetPt. last starts at Length-2 so that i+1 stays
    /// valid. E.g. [0, 0.75, 1.000001] with t = 0.9 gives i = 1 and a fraction of about 0.6.
    /// </summary>
    private static Vector3 getPoint(List<Vector2> verts, float[] floats, float t) {
      // Binary search
      int first = 0;
      int last = floats.Length - 2;

      while (first < last) {
        var mid = (first + last) / 2;

        if (floats[mid + 1] + 1e-6f < t)
          first = mid + 1;
        else
          last = mid;
      }

      var i = first;
      var ts = (t - floats[i]) / (floats[i + 1] - floats[i]);
      return Ferr2D_Path.HermiteGetPt(verts, i, ts);
    }

    /// <summary>
    /// x picks the position along each path, clamped to [0, 1]; y picks the pair of paths and the
    /// blend between them. E.g. three paths and y = 0.75 scale to 1.5, so pair 1 to 2 at halfway.
    /// The result is in world space, unlike the mesh vertices.
    /// </summary>
    public Vector3 normalizedToGlobal(float x, float y) {
      init();

      y *= lines.Length - 1;
      var n = Mathf.FloorToInt(y);
      y -= n;
      // A y below 0 pins to the first path, and a y of 1 or more pins to the last, so n+1 never
      // passes the end of lines.
      if (n < 0) {
        n = 0;
        y = 0;
      }
      else if (n >= lines.Length - 1) {
        n = lines.Length - 2;
        y = 1;
      }

      var f1 = Mathf.Clamp01(x);
      var p1 = lines[n].transform.TransformPoint(getPoint(lines[n].pathVerts, lengths[n], f1));
      var p2 = lines[n + 1].transform.TransformPoint(getPoint(lines[n + 1].pathVerts, lengths[n + 1], f1));
      var f2 = Mathf.Clamp01(y);
      var yGlobal = Mathf.Lerp(p1.y, p2.y, curveZ.Evaluate(f2));
      var posPoint = Vector3.Lerp(p1, p2, f2);
      posPoint.y = yGlobal;
      return posPoint;
    }

    private void addPart(Ferr2D_Path pathA, Ferr2D_Path pathB, int segments, float width) {
      var vertList = pathA.pathVerts;
      var totalLength = calcLength(vertList);
      var vertList2 = pathB.pathVerts;
      var totalLength2 = calcLength(vertList2);
      var index = 0;
      var segmentPercentage = 0f;
      var index2 = 0;
      var segmentPercentage2 = 0f;
      var aZ = pathA.transform.position.z;
      var bZ = pathB.transform.position.z;
      var lengthZ = Mathf.Abs(aZ - bZ);
      for (int i = 0; i <= segments; i++) {
        var t = i / (float)segments;
        var percentage =
          calcPercentage(vertList, totalLength, ref index, ref segmentPercentage, t);
        var percentage2 =
          calcPercentage(vertList2, totalLength2, ref index2, ref segmentPercentage2, t);
        var pos1 = pathA.transform.TransformPoint(Ferr2D_Path.HermiteGetPt(vertList, index, percentage));
        var pos2 = pathB.transform.TransformPoint(Ferr2D_Path.HermiteGetPt(vertList2, index2, percentage2));
        for (int j = 0; j <= segmentsZ; j++) {
          var percent = j / (float)segmentsZ;
          var y = Mathf.Lerp(pos1.y, pos2.y, curveZ.Evaluate(percent));
          var position = Vector3.Lerp(pos1, pos2, percent);
          position.y = y;
          nodes.Add(transform.InverseTransformPoint(position));
          uvs.Add(new Vector2(
            width * textureScale.x * t,
            lengthZ * textureScale.y * percent
          ));
          if (i != 0 && j != 0)
            makeQuad(triangles, nodes.Count - segmentsZ - 3, nodes.Count - 2);
        }
      }
    }

    static float calcPercentage(List<Vector2> verts, float len, ref int segment, ref float segmentPercentage,
      float t) {
      var per = (t - segmentPercentage) / 
        (Vector2.Distance(verts[segment], verts[segment+1])/len);
      while (per > 1) {
        segmentPercentage += Vector2.Distance(verts[segment], verts[segment+1])/len;
        segment++;
        if (segment <= verts.Count -2) {
          per = (t - segmentPercentage) / 
            (Vector2.Distance(verts[segment], verts[segment+1])/len);
        }
        else {
          per = 0f;
        }
      }

      return per;
    }

    float calcLength(List<Vector2> verts) {
      float _distance = 0;
      for (int i = 0; i < verts.Count-1; i++) {
        _distance += Vector2.Distance(verts[i],verts[i+1]);
      }

      return _distance;
    }

    void makeQuad(List<int> triangles, int startIndex) {
      triangles.Add(startIndex);
      triangles.Add(startIndex+1);
      triangles.Add(startIndex+2);
      triangles.Add(startIndex+1);
      triangles.Add(startIndex+3);
      triangles.Add(startIndex+2);
    }

    void makeQuad(List<int> triangles, int startIndex1, int startIndex2) {
      triangles.Add(startIndex1);
      triangles.Add(startIndex1 + 1);
      triangles.Add(startIndex2);
      triangles.Add(startIndex1 + 1);
      triangles.Add(startIndex2 + 1);
      triangles.Add(startIndex2);
    }

    void drawX(Vector2 point, float size, Color color, float duration) {
      Debug.DrawLine(new Vector3(point.x - size, point.y - size), new Vector3(point.x + size, point.y + size), color,
        duration);
      Debug.DrawLine(new Vector3(point.x + size, point.y - size), new Vector3(point.x - size, point.y + size), color,
        duration);
    }
  }
}

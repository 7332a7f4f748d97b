/*
 * Packs two colors into a mesh's per-vertex data: color1's RGB and color2's red go into vertex
 * colors, and color2's green and blue go into the second UV set.
 */
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code.Spine {
  class SpineHelpers {
    public static void setMesh2Colors([NotNull] Mesh mesh, Color color1, Color color2) {
      var spColor = new Color(color1.r, color1.g, color1.b, color2.r);
      var texCoord = new Vector2(color2.g, color2.b);
      
      int vc = mesh.vertexCount;
      var cs = new Color[vc];
      var tcs = new Vector2[vc];
      
      // Every vertex gets the same values, e.g. color2 (0.2, 0.4, 0.6) gives alpha 0.2 and uv2
      // (0.4, 0.6).
      for (int i = 0; i < vc; i++) { cs[i] = spColor; tcs[i] = texCoord; }
      
      mesh.colors = cs;
      mesh.uv2 = tcs;
    }
  }
}

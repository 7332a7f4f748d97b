/*
 * Shows an atlas region as a mesh. It then copies the atlas texture, sets the alpha of the pixels
 * inside the region's UV rectangle to 255, and puts the copy on the material.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using AtlasRegion = Spine.AtlasRegion;
using Color32 = UnityEngine.Color32;

namespace Assets.Code.Spine {
  public class SpineAtlasTest : MonoBehaviour {
    [SerializeField] AtlasAsset atlasAsset;
    [SerializeField, SpineAtlasRegion] string atlasRegion;

    MeshFilter mf;
    MeshRenderer mr;

    internal void Awake() {
      mf = gameObject.AddComponent<MeshFilter>();
      mr = gameObject.AddComponent<MeshRenderer>();

      AtlasRegion region = atlasAsset.GetAtlas().FindRegion(atlasRegion);

      Material material;
      mf.mesh = atlasAsset.GenerateMesh(atlasRegion, null, out material);
      mr.material = material;

      // The atlas texture is copied so that the pixel edits don't touch the asset's own texture.
      Texture2D newTexture = Instantiate((Texture2D)material.mainTexture);
      Color32[] pixels = newTexture.GetPixels32();
      int width = newTexture.width;
      int height = newTexture.height;

      // UVs are scaled to pixel indices, e.g. u 0.25 on a 1024-wide texture gives x0 256.
      int x0 = (int) (region.u  * width);
      int y0 = (int) (region.v  * height);
      int x1 = (int) (region.u2 * width);
      int y1 = (int) (region.v2 * height);
      
      for (int x = x0; x < x1; x++) {
        // Rows run from v2 up to v, so the loop body runs only when region.v2 is below region.v;
        // otherwise no pixel changes.
        for (int y = y1; y < y0; y++) {
          // Pixel arrays are stored row by row, width pixels per row.
          var idx = x + y * width;
          Color32 px = pixels[idx];
          px.a = 255;
          pixels[idx] = px;
        }
      }

      newTexture.SetPixels32(pixels);
      // Uploads the pixels and drops the CPU copy, so this texture can no longer be read or
      // written from script.
      newTexture.Apply(makeNoLongerReadable: true);
      material.mainTexture = newTexture;
    }
  }
}

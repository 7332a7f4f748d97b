/*
 * Draws a single Spine atlas region as a mesh on this GameObject, with two tint colors packed into
 * its vertex data and an optional material prototype. Awake adds the MeshFilter and MeshRenderer
 * and builds the mesh once; each setter stores its value and calls refresh, which rebuilds the
 * mesh, colors and material.
 */
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code.Spine {
  public class SpineAtlasRenderer : MonoBehaviour {
    [SerializeField] AtlasAsset atlasAsset;
    [SpineAtlasRegion, SerializeField] string atlasRegion;
    [SerializeField] Color color1;
    [SerializeField] Color color2;
    MeshFilter mf;
    MeshRenderer mr;
    Material materialPrototype;

    internal void Awake() {
      mf = gameObject.AddComponent<MeshFilter>();
      mr = gameObject.AddComponent<MeshRenderer>();

      refresh();
    }

    void refresh() {
      Material material;
      // GenerateMesh also outputs the material that belongs to the region.
      mf.mesh = atlasAsset.GenerateMesh(atlasRegion, mf.mesh, out material);
      SpineHelpers.setMesh2Colors(mf.mesh, color1, color2);

      // Without a prototype the atlas material is used as is; with one, a cached copy of the
      // prototype that carries the atlas texture is used instead.
      if (material != null && materialPrototype != null) {
        material = SpineAttachmentMaterial.convertMaterial(material, materialPrototype);
      }

      mr.material = material;
    }

    public void set2Colors(Color color1, Color color2) {
      this.color1 = color1;
      this.color2 = color2;
      refresh();
    }

    public void setAtlasRegion(string atlasRegion) {
      this.atlasRegion = atlasRegion;
      refresh();
    }

    public void setMaterialPrototype(Material materialPrototype) {
      this.materialPrototype = materialPrototype;
      refresh();
    }
  }
}

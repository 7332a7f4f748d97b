/*
 * Builds this object's mesh from its sprite with WindySpriteHelper, using the sway type and shift.
 * It also sets the helper's default material. Awake does this in edit mode too, without force.
 * With no sprite nothing changes.
 */
using UnityEngine;

namespace Assets {
  /// <summary>Draws a sprite as a mesh swayed by the wind of <see cref="WindySpriteManager"/>.</summary>
  [ExecuteInEditMode, RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
  public class WindySprite : MonoBehaviour {
    public enum Type : byte { CIRCULAR, LINEAR }

    public Sprite sprite;
    [SerializeField] Type type;
    [SerializeField] byte shift;

    void Awake() => regenerate(false);

    public void regenerate(bool force) {
      if (!sprite) return;
      GetComponent<MeshFilter>().mesh =
        WindySpriteHelper.getModifiedMesh(new WindySpriteHelper.WindySpriteData(sprite, type, shift), force);
      GetComponent<MeshRenderer>().sharedMaterial = WindySpriteHelper.getDefaultMaterial();
    }
  }
}

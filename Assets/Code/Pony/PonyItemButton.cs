/*
 * Shows one customization item as a button: assigning item draws its icon through the atlas
 * renderer, with its colors, material and scale, and separate calls toggle the equipped mark, the
 * lock badges and a sparkle effect.
 */
using Assets.Code.Screens;
using Assets.Code.Spine;
using UnityEngine;

namespace Assets.Code.Pony {
  public class PonyItemButton : MonoBehaviour {
    public enum LockType { UNLOCKED, GET_FREE, GET_PREMIUM }

    public SpineAtlasRenderer atlasRenderer;
    public GameObject equippedImage;
    public GameObject getFreeImage;
    public GameObject getPremiumImage;
    public ParticleSystem sparkles;

    PonyCustomizeScreen.ItemWithColor _item;
    public PonyCustomizeScreen.ItemWithColor item {
      get {
        return _item;
      }
      // A null item clears the icon and hides both lock badges, while a non-null item leaves the
      // badges as they are, so callers set them with setLockType.
      set {
        _item = value;
        if (_item == null) {
          atlasRenderer.setAtlasRegion(string.Empty);
          setLockType(LockType.UNLOCKED);
        }
        else {
          atlasRenderer.setAtlasRegion(_item.item.atlasRegion);
          atlasRenderer.set2Colors(_item.colorData.colorDark, _item.colorData.colorLight);
          atlasRenderer.setMaterialPrototype(_item.colorData.material);
          // Icons render at 20 times the item's iconScale, so an iconScale of 0.5 gives a local
          // scale of 10.
          atlasRenderer.transform.localScale = Vector3.one * 20 * _item.item.iconScale;
        }
      }
    }

    public void setEquipped(bool equiped) {
      equippedImage.SetActive(equiped);
    }

    public void setLockType(LockType lockType) {
      getFreeImage.SetActive(lockType == LockType.GET_FREE);
      getPremiumImage.SetActive(lockType == LockType.GET_PREMIUM);
    }

    public void sparkle() {
      if (sparkles) sparkles.Play();
    }
  }
}

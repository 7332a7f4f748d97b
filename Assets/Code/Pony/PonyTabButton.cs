/*
 * Switches a tab's background between the active and inactive sprites and sets its icon sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Pony {
  public class PonyTabButton : MonoBehaviour {

    public Image icon;
    public Image back;

    public Sprite active;
    public Sprite inactive;

    public void setActive(bool isActive) {
      this.back.sprite = isActive ? active : inactive;
    }

    public void setIcon(Sprite iconSprite) {
      this.icon.sprite = iconSprite;
    }

  }
}

/*
 * Holds one achievement row: text, a check marker and an icon; the icon comes from an
 * inspector-assigned pack, picked by achievement type or as the level-finished or perfect-run
 * sprite.
 */
#region

using Assets.Code.Advanced;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

#endregion

namespace Assets.Code.Screens.Bindings {
  public class AchievementInfoBinding : MonoBehaviour {
    public Text text;
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name "star".
    /// </summary>
    [FormerlySerializedAs("star")]
    public GameObject checkActive;


    public Image icon;
    public AchievementIcons iconPack; // Set from inspector

    public void setIconAchievement(WorldBinding.AchievementType type) {
      icon.sprite = iconPack.iconByType(type);
    }

    public void setIconLevelFinished() {
      icon.sprite = iconPack.levelFinished;
    }

    public void setIconPerfect() {
      icon.sprite = iconPack.perfect;
    }
  }
}

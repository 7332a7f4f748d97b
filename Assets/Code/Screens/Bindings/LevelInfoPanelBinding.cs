/*
 * Fills the level info panel for a level: its title, a check for each of four completed
 * achievements, and the text and icon of each achievement row.
 */
#region

using Assets.Code.Models;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Assets.Code.Screens.Bindings {
  public class LevelInfoPanelBinding : MonoBehaviour, IMB_Awake {
    public Text levelName;

    public AchievementInfoBinding achievement1;
    public AchievementInfoBinding achievement2;
    public AchievementInfoBinding achievement3;
    public AchievementInfoBinding achievement4;

    public GameObject playButton;
    public GameObject closeButton;

    public void setLevel(LevelId levelId, WorldModel world) {
      // Level ids start at 0, so id 0 is shown as "Level 1".
      levelName.text = "Level " + (levelId.value + 1);

      var achievements = world.binding.getAchievements(levelId);
      var completedAchievements = world.getCompletedAchievements(levelId);
      // Completion flags _1 to _4 map in order to the four rows.
      achievement1.checkActive.SetActive(completedAchievements._1);
      achievement2.checkActive.SetActive(completedAchievements._2);
      achievement3.checkActive.SetActive(completedAchievements._3);
      achievement4.checkActive.SetActive(completedAchievements._4);

      // Only the middle two rows take level-specific text: row 2 shows the level's first
      // achievement and row 3 its second, while rows 1 and 4 keep the fixed texts set in Awake.
      achievement2.text.text = achievements.achievement1.description();
      achievement3.text.text = achievements.achievement2.description();

      achievement1.setIconLevelFinished();
      achievement2.setIconAchievement(achievements.achievement1.type);
      achievement3.setIconAchievement(achievements.achievement2.type);
      achievement4.setIconPerfect();
    }

    public void Awake() {
      achievement1.text.text = "Level Completed";
      achievement4.text.text = "Perfect Run";
    }
  }
}

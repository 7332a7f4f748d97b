/*
 * Star-showing level button. Each of the four stars is visible only when its matching achievement
 * is completed, and the lock and background follow whether the level is playable. Lock image and
 * background may be absent here, but the label may not.
 */
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine.UI;

namespace Assets.Code {
  class LevelButtonAdvanced : LevelButton {
    public Image star1, star2, star3, specialStar;

    public override void setWorld(Models.WorldModel world, Models.LevelId levelId) {
      setLevelId(levelId);
      var achievements = world.getCompletedAchievements(levelId);
      setStar(star1, achievements._1);
      setStar(star2, achievements._2);
      setStar(star3, achievements._3);
      setStar(specialStar, achievements._4);

      var playLevel = world.canPlayLevel(levelId);
      label.gameObject.SetActive(playLevel);
      if (lockImage) lockImage.gameObject.SetActive(!playLevel);
      if (background) background.enabled = playLevel;
    }

    private static void setStar(Image image, bool got) {
      image.gameObject.SetActive(got);
    }
  }
}

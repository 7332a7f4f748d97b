/*
 * Map-style level button. Stars appear only on playable levels, each with its active or special
 * sprite when earned and the inactive sprite otherwise. The background sprite is picked per group
 * of levels, or inactiveBack when the level is locked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  class LevelButtonAdvancedMap : LevelButton {
    public Image star1, star2, star3, specialStar;
    public Sprite activeNormal, inactive, activeSpecial, inactiveBack;
    public Sprite[] backgrounds;
    public int levelsPerWorld;

    public override void setWorld(Models.WorldModel world, Models.LevelId levelId) {
      setLevelId(levelId);
      var achievements = world.getCompletedAchievements(levelId);
      var playLevel = world.canPlayLevel(levelId);
      setStar(star1, activeNormal, achievements._1, playLevel);
      setStar(star2, activeNormal, achievements._2, playLevel);
      setStar(star3, activeNormal, achievements._3, playLevel);
      setStar(specialStar, activeSpecial, achievements._4, playLevel);

      var playBaseLevel = world.canPlayLevel(levelId);
      label.gameObject.SetActive(playBaseLevel);
      if (lockImage) lockImage.gameObject.SetActive(!playBaseLevel);
      // Picks one background per levelsPerWorld levels, clamped to the array. With levelsPerWorld
      // 10 and three backgrounds, level 25 uses index 2, and level 45 is clamped to index 2.
      var bgNum = Mathf.Clamp(levelId.value/levelsPerWorld, 0, backgrounds.Length - 1);
      var backSprite = backgrounds[bgNum];
      background.sprite = playBaseLevel ? backSprite : inactiveBack;
    }

    private void setStar(Image image, Sprite active, bool got, bool levelUnlocked) {
      image.gameObject.SetActive(levelUnlocked);
      image.sprite = got ? active : inactive;
    }
  }
}

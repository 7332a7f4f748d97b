/*
 * Achievement row with an extra marker for achievements earned earlier.
 */
#region

using UnityEngine;

#endregion

namespace Assets.Code.Screens.Bindings {
  public class AchievementInfoEndLevelBinding : AchievementInfoBinding {
    public GameObject checkGotPreviously;
  }
}

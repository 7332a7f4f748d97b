/*
 * Ties the no-ads screen to the shared item-unlock screen logic, tagging it with the NoAds screen
 * identifier.
 */
using Assets.Code.Screens.Unlock;

namespace Assets.Code.Screens {
  public class NoAdsScreen : ItemUnlockScreen {
    public class Init : ItemUnlockScreen.Init {
      public Init(NoAdsScreen backing) : 
        base(backing, enums.ScreensEnum.NoAds) {}
    }
  }
}

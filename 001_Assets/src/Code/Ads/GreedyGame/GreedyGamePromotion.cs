using Assets.Code.UI;

namespace Assets.Code.Ads.GreedyGame {
  /// <summary>A sponsor's promotion shown in the menus.</summary>
  public class GreedyGamePromotion {
    public class Init {
      /// <summary>Shown on the start screen instead of the game's own logo.</summary>
      public readonly LogoUIBinding logo;

      public Init(LogoUIBinding logo) {
        this.logo = logo;
      }
    }
  }
}

/*
 * Bundles the inputs for ads initialisation: offerwall button positions, a delayed-init ads
 * subsystem, analytics, common game config and an optional GreedyGame promotion init.
 */
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Init
{
  public class AdsInitPartArgs
  {
    public readonly OfferwallButtonPositions offerwall;
    public readonly IDelayedInitSubsystem<LORVARELAds> subsystem;
    public readonly LORVARELAnalytics analytics;
    public readonly GameConfigCommon gameConfig;
    public readonly Option<GreedyGamePromotion.Init> ggPromotion;

    /// <summary>
    /// ggPromotion may be omitted and then holds the default Option value.
    /// </summary>
    public AdsInitPartArgs(
      OfferwallButtonPositions offerwall, IDelayedInitSubsystem<LORVARELAds> subsystem, LORVARELAnalytics analytics, 
      GameConfigCommon gameConfig, Option<GreedyGamePromotion.Init> ggPromotion = default(Option<GreedyGamePromotion.Init>)
    ) {
      this.offerwall = offerwall;
      this.subsystem = subsystem;
      this.analytics = analytics;
      this.gameConfig = gameConfig;
      this.ggPromotion = ggPromotion;
    }
  }
}

/*
 * Declares an empty config interface and the capabilities an A/B test can name.
 */
namespace Assets.Code.Configuration {
  public interface IGameSpecificConfig { }

  public enum ABTestCapability { FPS, RewardedWinCar }
}

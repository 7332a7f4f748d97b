/*
 * Lists the game variants; screens use them, for example, to decide on back buttons.
 */
namespace Assets.Code {
  public enum GameFlavor { withSpeedAds, noSpeedAds, withFKRs, PonyA }
}

/*
 * One value per game screen, Start through PonyCustomize, numbered 0 to 21 by default.
 */
namespace Assets.Code.Screens.enums {
  public enum ScreensEnum {
    Start, CarSelect, LevelSelect, WorldSelect, WorldUnlock, NoAds, Play, LevelFinished, ParentalGate, Settings,
    Lottery, Currency, MoreGames, About, BuyBox, BuyCar, BuyCoins, CarUnlock, DailyReward, FinishedAllLevels, Loading,
    PonyCustomize
  }
}

/*
 * Turns screen names into ScreensEnum values. parseScreensEnumE returns Right with the value or
 * Left with a message quoting the input, and parseScreensEnum keeps only the Right side as an
 * Option, dropping the message.
 */
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Screens.enums
{
    public static class ScreensEnumExts {
      public static Option<ScreensEnum> parseScreensEnum(this string name) =>
        parseScreensEnumE(name).rightValue;
      
      public static Either<string, ScreensEnum> parseScreensEnumE(this string name) {
        // Matching is exact and case-sensitive, and several names share one value: each
        // "Forwarder" name maps like its base name, so "Level Select Forwarder" gives LevelSelect,
        // and "Currency Dialogs" gives Currency. Null or any unlisted name reaches default and
        // yields Left.
        switch (name) {
          case "Start"                : return Either<string, ScreensEnum>.Right(ScreensEnum.Start);
          case "Car Select"           : return Either<string, ScreensEnum>.Right(ScreensEnum.CarSelect);
          case "Car Select Forwarder" : return Either<string, ScreensEnum>.Right(ScreensEnum.CarSelect);
          case "Level Select"         : return Either<string, ScreensEnum>.Right(ScreensEnum.LevelSelect);
          case "Level Select Forwarder": return Either<string, ScreensEnum>.Right(ScreensEnum.LevelSelect);
          case "World Select"         : return Either<string, ScreensEnum>.Right(ScreensEnum.WorldSelect);
          case "World Unlock"         : return Either<string, ScreensEnum>.Right(ScreensEnum.WorldUnlock);
          case "No Ads"               : return Either<string, ScreensEnum>.Right(ScreensEnum.NoAds);
          case "Play"                 : return Either<string, ScreensEnum>.Right(ScreensEnum.Play);
          case "Level Finished"       : return Either<string, ScreensEnum>.Right(ScreensEnum.LevelFinished);
          case "Level Finished Forwarder":
            return Either<string, ScreensEnum>.Right(ScreensEnum.LevelFinished);
          case "Parental Gate" : return Either<string, ScreensEnum>.Right(ScreensEnum.ParentalGate);
          case "Settings"      : return Either<string, ScreensEnum>.Right(ScreensEnum.Settings);
          case "Lottery"       : return Either<string, ScreensEnum>.Right(ScreensEnum.Lottery);
          case "Currency Dialogs" : return Either<string, ScreensEnum>.Right(ScreensEnum.Currency);
          case "MoreGames" : return Either<string, ScreensEnum>.Right(ScreensEnum.MoreGames);
          case "About" : return Either<string, ScreensEnum>.Right(ScreensEnum.About);
          default : return Either<string, ScreensEnum>.Left($"Unkown screen name '{name}'");
        }
      }
    }
}

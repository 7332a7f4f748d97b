/*
 * Keeps two player-pref values: the number of races since installation and whether this is the
 * first session.
 */
using com.beltelor.LORVARELLib.Data;

namespace Code {
  public class GamePrefs {
    readonly PrefVal<int> races = PrefVal.player.integer("races-since-installation");
    public readonly bool firstSession;

    public GamePrefs() {
      var launchedBefore = PrefVal.player.boolean("launched-before");
      // The flag is written right after it is read, so only the first GamePrefs built on the very
      // first launch sees firstSession as true.
      firstSession = !launchedBefore.value;
      launchedBefore.value = true;
    }

    public int racesSinceInstallation => races.value;
    public void newRace() => races.value++;
  }
}

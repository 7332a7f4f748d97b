/*
 * Runs the built game as a separate dotnet process, drives it through standard input with typed
 * commands such as press, touch, wait, pad, type and screen, and matches what it printed. Each
 * test gets its own temporary data directory, passed in GAME_DATA_DIR, so a second boot in the
 * same test sees what the first saved, and Dispose removes it. Tests follow the consent and age
 * gates, screen flow, scheduled notifications, rate-us feedback, the pony flavour, pad control,
 * the coin offer and the promoted games, some with ServicesTests.Server on port 8731.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

/// <summary>The start chain run by the player, in a process of its own, as a person at its typed commands would.</summary>
public class StartTests : IDisposable {
  /// <summary>
  /// xUnit makes a new instance for each test, so the Guid gives each test its own folder.
  /// </summary>
  readonly string dataDir = Path.Combine(Path.GetTempPath(), "kids-racing-start-" + Guid.NewGuid().ToString("N"));
  /// <summary>
  /// Command-line flags for the player; some tests change them before calling play.
  /// </summary>
  string flags = "--debug";

  public void Dispose() { if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true); }

  /// <summary>Runs the player with typed commands; gives what it printed, its debug log included.</summary>
  string play(params string[] commands) {
    // Starts the test assembly's Program under dotnet with the current flags.
    var start = new ProcessStartInfo("dotnet", $"\"{typeof(Program).Assembly.Location}\" {flags}") {
      RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
    };
    start.Environment["GAME_DATA_DIR"] = dataDir;
    using (var player = Process.Start(start)) {
      var log = new StringBuilder();
      // Stderr is read asynchronously while stdout is read to the end, so one full pipe can't
      // stall the other.
      player.ErrorDataReceived += (_, line) => { lock (log) log.AppendLine(line.Data); };
      player.BeginErrorReadLine();
      foreach (var c in commands) player.StandardInput.WriteLine(c);
      // The quit command ends the player, which lets ReadToEnd return.
      player.StandardInput.WriteLine("quit");
      var output = player.StandardOutput.ReadToEnd();
      player.WaitForExit();
      // The lock matches the one the stderr handler takes while appending.
      lock (log) return output + log;
    }
  }

  const string startScreen = "[screen] ScreenBehaviour[Start]";
  /// <summary>
  /// Commands that take a first boot past the consent and age gates and then wait 5 s.
  /// </summary>
  static readonly string[] gates = { "press _continue", "press left", "press boy", "press ok", "wait 5" };

  [Fact]
  public void theFirstBootAsksConsentAndAgeThenShowsTheStartScreenAndTheNextBootSkipsTheGates() {
    var first = play(gates);
    Assert.Contains("[screen] consentGate", first);
    Assert.Contains("[screen] ageGate", first);
    Assert.Contains(startScreen, first);

    // The second boot uses the same data folder, so the answers saved by the first are found.
    var second = play("wait 2");
    Assert.DoesNotContain("consentGate", second);
    Assert.Contains(startScreen, second);
  }

  [Fact]
  public void fromTheStartScreenAPlayerRacesToTheFinishAndPicksAWorldACarAndALevel() {
    var output = play(gates.Concat(new[] {
      "press _start", "touch Finish", "wait 3", "press home", "press _start", "press #1",
      "press _tapToUnlock", "wait 4", "press buttonPrefab(Clone)"
    }).ToArray());
    // (?s) lets . cross lines, so the pattern checks that the screens appear in this order.
    Assert.Matches(
      @"(?s)Start\].*LevelInit.*Level Finished\].*Start\].*World Select\].*Car Select\].*Level Select\]", output
    );
  }

  [Fact]
  public void theDailyRewardAndTheNextFreeWorldAreScheduledAsNotifications() {
    var output = play(gates);
    Assert.Contains("Scheduling local notification (LocalNotificationId(2))", output);
    Assert.Contains("Scheduling local notification (LocalNotificationId(3))", output);
  }

  [Fact]
  public void rateUsAnsweredNoTakesTheFeedbackTypedIntoItsFormToTheFeedbackServer() {
    // Starts the local server on fixed port 8731 with root config, so request paths resolve under
    // data/config.
    using (var server = new ServicesTests.Server(8731, "config")) {
      var output = play(gates.Concat(new[] {
        "press _start", "touch Finish", "wait 120", "press restart", "touch Finish", "wait 10", "press dialogPosSmall",
        "press button1", "screen", "type input More trucks!", "press button2", "wait 5", "screen"
      }).ToArray());
      Assert.Matches(@"(?s)Where can we improve\?.*placeholder: Write all your thoughts here.*Thank you!", output);
      // Posts are URL-decoded before looking for the typed feedback.
      Assert.Contains(server.posts, post => WebUtility.UrlDecode(post).Contains("data=[Kids Racing] More trucks!"));
    }
  }

  [Fact]
  public void thePonyFlavourHasThePonyDressedUpBeforeTheWorlds() {
    // The flag is set before play, which reads it when starting the player.
    flags = "--debug --pony";
    var output = play(gates.Concat(new[] {
      "press _start", "touch Finish", "wait 3", "press home", "press _start", "press #5", "press play", "press #1",
      "press #4", "screen"
    }).ToArray());
    Assert.Matches(
      @"(?s)Level Finished\].*Start\].*Pony Customize\].*World Select\].*LevelInit.*car\(Clone\)/ponyAnimation wears: akis_2",
      output
    );
  }

  [Fact]
  public void withAPadTheStickMovesTheCursorOverAButtonThatAPressesAndBGoesBack() {
    var output = play(gates.Concat(new[] {
      "pad LeftStickRight 2", "pad LeftStickUp 2", "pad Action1", "pad Action2"
    }).ToArray());
    Assert.Matches(@"(?s)Start\].*Settings\].*Start\]", output);
  }

  [Fact]
  public void withTooFewCoinsToUnlockTheNextCarTheGameOffersCoinsToBuyBehindTheParentalGate() {
    // The --ios flag starts the player on the iOS path.
    flags = "--debug --ios";
    var output = play(gates.Concat(new[] {
      "press _start", "touch Finish", "wait 3", "press home", "press _start", "press worldSelect/grid/button(Clone)",
      "press _tapToUnlock", "wait 4", "press _buyWithCoins", "screen", "press button1", "press coins/button"
    }).ToArray());
    Assert.Matches(@"(?s)Car Select\].*Do you want to buy more\?.*BuyCoinsScreen\+InitEphemeral.*Parental Gate\]", output);
  }

  [Fact]
  public void withTheGameServersTheStartScreenShowsTheSponsorAndTheOtherGamesWhichOpenInMoreGamesOnEachStart() {
    // The local server on fixed port 8731 supplies the sponsor and the other games.
    using (new ServicesTests.Server(8731)) {
      const string openTrucks = @"(?s)Start\].*MoreGamesScreen.*gameName: Trucks";
      var first = play(gates.Concat(new[] { "screen", "press promoGamePlacesParent/game/_click", "screen" }).ToArray());
      Assert.Contains("sponsor logo(Clone)/sponsor: Sponsor", first);
      Assert.Matches(openTrucks, first);
      // A second boot again opens the same game in the more-games screen.
      Assert.Matches(openTrucks, play("wait 2", "press promoGamePlacesParent/game/_click", "screen"));
    }
  }
}

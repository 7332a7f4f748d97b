/*
 * Defines the event objects pushed onto the screen event stream to request screen changes and
 * report button presses. Events without data are singletons: a private constructor plus a static
 * instance means every push of, say, a home click shares one object. Events that carry data are
 * immutable objects whose readonly fields are set in their constructors. That data is the target
 * screen, the refill mode and analytics name, a back-navigation predicate, or a cross-promotion
 * game.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace Assets.Code.Screens.Events {
  public class ScreenEventChangeToScreen : ScreenEvent {
    public readonly IUsableScreen screen;

    public ScreenEventChangeToScreen(IUsableScreen screen) { this.screen = screen; }

    public override string ToString() => $"{nameof(ScreenEventChangeToScreen)}({screen})";
  }

  public abstract class ScreenEventSimpleButtonClicked : ScreenEvent {
    /// <summary>
    /// Prints the runtime type name in brackets, for example "[ScreenEventHomeClicked]", so each
    /// subclass gets a readable name without its own override. ScreenEventMoreGamesClicked inherits
    /// this too, so its fields are not printed.
    /// </summary>
    public override string ToString() => $"[{ GetType().Name }]";
  }

  public class ScreenEventRestartClicked : ScreenEventSimpleButtonClicked {
    ScreenEventRestartClicked() { }
    public static readonly ScreenEventRestartClicked instance = new ScreenEventRestartClicked();
  }

  public class ScreenEventBuyBoxClicked : ScreenEventSimpleButtonClicked {
    ScreenEventBuyBoxClicked() { }
    public static readonly ScreenEventBuyBoxClicked instance = new ScreenEventBuyBoxClicked();
  }

  public class ScreenEventNeedMoreCoins : ScreenEventSimpleButtonClicked {
    ScreenEventNeedMoreCoins() { }
    public static readonly ScreenEventNeedMoreCoins instance = new ScreenEventNeedMoreCoins();
  }

  public class ScreenEventRefillClicked : ScreenEvent {
    public enum Mode {
      Free, Buy, WatchAd
    }

    /// E.g. "Levels Screen" or "Current Level" or "Pause Popup";
    /// Used for analytics reporting
    public readonly string analyticsScreenName;
    public readonly Mode mode;

    public ScreenEventRefillClicked(Mode mode, string analyticsScreenName) {
      this.mode = mode;
      this.analyticsScreenName = analyticsScreenName;
    }
    
    /// <summary>
    /// Example output: "ScreenEventRefillClicked[mode: Buy, analyticsScreenName: Pause Popup]".
    /// </summary>
    public override string ToString() =>
      $"{nameof(ScreenEventRefillClicked)}[" +
        $"{nameof(mode)}: {mode}, " +
        $"{nameof(analyticsScreenName)}: {analyticsScreenName}" +
      "]";
  }

  public class ScreenEventCarSelectClicked : ScreenEventSimpleButtonClicked {
    ScreenEventCarSelectClicked() { }
    public static readonly ScreenEventCarSelectClicked instance = new ScreenEventCarSelectClicked();
  }
  
  /// <summary>
  /// Unlike the other button events, its constructor is public because it carries a predicate over
  /// a screen's tag list. default_ accepts any tag list; callers can pass a narrower predicate
  /// instead.
  /// </summary>
  public class ScreenEventBackClicked : ScreenEventSimpleButtonClicked {
    public static readonly ScreenEventBackClicked default_ = 
      new ScreenEventBackClicked(_ => true);

    public readonly Fn<ImmutableList<ScreenTag>, bool> suitableScreenToGoToPredicate;

    public ScreenEventBackClicked(Fn<ImmutableList<ScreenTag>, bool> suitableScreenToGoToPredicate) {
      this.suitableScreenToGoToPredicate = suitableScreenToGoToPredicate;
    }
  }

  public class ScreenEventNextLevelClicked : ScreenEventSimpleButtonClicked {
    ScreenEventNextLevelClicked() { }
    public static readonly ScreenEventNextLevelClicked instance = new ScreenEventNextLevelClicked();
  }
  
  public class ScreenEventHomeClicked : ScreenEventSimpleButtonClicked {
    ScreenEventHomeClicked() { }
    public static readonly ScreenEventHomeClicked instance = new ScreenEventHomeClicked();
  }
  
  public class ScreenEventContinueClicked : ScreenEventSimpleButtonClicked {
    ScreenEventContinueClicked() { }
    public static readonly ScreenEventContinueClicked instance = new ScreenEventContinueClicked();
  }

  public class ScreenEventMoreGamesClicked : ScreenEventSimpleButtonClicked {
    public struct XPromoGameData {
      public readonly XPromoGridButtonSettings settings;
      /// <summary>
      /// The icon is held as a Future, so the event can be built and sent before the texture has
      /// loaded.
      /// </summary>
      public readonly Future<Texture2D> iconF;

      public XPromoGameData(XPromoGridButtonSettings settings, Future<Texture2D> iconF) {
        this.settings = settings;
        this.iconF = iconF;
      }
    }

    public readonly IUsableScreen fromScreen;
    /// <summary>
    /// None when no specific game is chosen, as with the one-argument constructor. The
    /// XPromoGameData overload wraps its argument with some().
    /// </summary>
    public readonly Option<XPromoGameData> gameToOpen;

    public ScreenEventMoreGamesClicked(IUsableScreen fromScreen, Option<XPromoGameData> gameToOpen) {
      this.fromScreen = fromScreen;
      this.gameToOpen = gameToOpen;
    }

    public ScreenEventMoreGamesClicked(IUsableScreen fromScreen) : 
      this(fromScreen, Option<XPromoGameData>.None) {}

    public ScreenEventMoreGamesClicked(IUsableScreen fromScreen, XPromoGameData gameToOpen) :
      this(fromScreen, gameToOpen.some()) {}
  }

  public class ScreenEventSettingsButtonClick : ScreenEventSimpleButtonClicked {
    ScreenEventSettingsButtonClick() { }

    public static readonly ScreenEventSettingsButtonClick instance = new ScreenEventSettingsButtonClick();
  }
  
  public class ScreenEventAboutButtonClick : ScreenEventSimpleButtonClicked {
    ScreenEventAboutButtonClick() { }

    public static readonly ScreenEventAboutButtonClick instance = new ScreenEventAboutButtonClick();
  }
}

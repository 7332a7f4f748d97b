/*
 * Defines what the screen system asks of every screen, along with marker interfaces for usable,
 * ephemeral, start and buy-whole-game screens, the screen tags and the base event type.
 */
using System;
using System.Collections.Immutable;
using Assets.Code.Screens.enums;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
  public interface IScreen {
    /// <summary>
    /// Whether the back button shows can depend on the game flavor.
    /// </summary>
    bool backButtonEnabled(GameFlavor flavor);
    string baseScreenName { get; }
    string nameSuffix { get; }
    GameObject gameObject { get; }
    bool useBackground { get; }
    ScreensEnum screenType { get; }
    ImmutableList<ScreenTag> tags { get; }
    /// <returns> true if was handled, false otherwise </returns>
    bool handleBack();
    /// <returns> true if the left screen goes to the history </returns>
    bool onLeaveTo(IUsableScreen newScreen);
    void onBecomeActive();
    IRxVal<bool> blockScreenEvents { get; }
  }

  public interface IUsableScreen : IScreen {}
  /// <summary>
  /// Ephemeral screens must also be disposable.
  /// </summary>
  public interface IEphemeralScreen : IUsableScreen, IDisposable {}
  public interface IStartScreen : IUsableScreen {}

  public interface IHasBuyWholeGameButton : IUsableScreen {
    UIClickForwarder buyAllContent { get; }
    bool buyAllContentHasPrice { get; }
  }

  public enum ScreenTag { CLOSED_FAMILY, MainMenu }

  /// <summary>
  /// Base type for the events that screens push to an event stream, as LevelFinishedScreenBase
  /// does.
  /// </summary>
  public abstract class ScreenEvent {}
}

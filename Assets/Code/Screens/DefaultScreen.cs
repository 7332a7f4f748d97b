/*
 * Gives screens a common base. It stores the screen type and an optional name suffix, and derives
 * a spaced display name from the enum value. Activation enables the screen's GameObject and then
 * signals onBecomeActiveObs. Leaving disables the object and returns recordInHistory, which tells
 * the caller whether the screen should be kept in history.
 */
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using Assets.Code.Screens.enums;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine.EventSystems;

namespace Assets.Code.Screens {
  public abstract class DefaultScreen : IScreen {
    /// <summary>
    /// Starts false. Subclasses write to this ref, while outside code sees only the read-only view.
    /// </summary>
    protected IRxRef<bool> _blockScreenEvents = RxRef.a(false);
    public IRxVal<bool> blockScreenEvents => _blockScreenEvents;

    public virtual ImmutableList<ScreenTag> tags { get; } = ImmutableList<ScreenTag>.Empty;

    readonly Subject<Unit> _onBecomeActive = new Subject<Unit>();
    public Observable<Unit> onBecomeActiveObs => _onBecomeActive;

    public abstract UnityEngine.GameObject gameObject { get; }

    public ScreensEnum screenType { get; }
    public string nameSuffix { get; }
    public string baseScreenName { get; }

    protected DefaultScreen(ScreensEnum screenType, string nameSuffix = null) {
      this.screenType = screenType;
      // A null suffix becomes empty so later name joining never receives null.
      this.nameSuffix = nameSuffix ?? "";
      baseScreenName = computeBaseScreenName(screenType);
    }

    /// <summary>
    /// Inserts a space wherever a lowercase letter is followed by an uppercase one; for example,
    /// CarSelect becomes Car Select.
    /// </summary>
    public static Regex baseScreenNameRegex = new Regex("([a-z])([A-Z])");
    public static string computeBaseScreenName(ScreensEnum screen) =>
      baseScreenNameRegex.Replace(screen.ToString(), "$1 $2");

    public override string ToString() =>
      $"{nameof(ScreenBehaviour)}[{this.analyticsScreenName()}]";

    public virtual bool backButtonEnabled(GameFlavor flavor) => true;
    public virtual bool useBackground => true;
    public virtual bool recordInHistory => true;

    /// <returns> true if was handled, false otherwise </returns>
    public virtual bool handleBack() => false;

    public virtual void onBecomeActive() {
      gameObject.SetActive(true);
      // Pushed after SetActive, so subscribers see the object already enabled.
      _onBecomeActive.push(F.unit);
    }

    public virtual void disable() {
      gameObject.SetActive(false);
    }

    public virtual bool onLeaveTo(IUsableScreen newScreen) {
      disable();
      return recordInHistory;
    }
  }
}

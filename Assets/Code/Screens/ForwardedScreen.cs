/*
 * Wraps another screen and forwards every IScreen member to it. Most members are virtual, so a
 * subclass can override single behaviours while the rest keep the wrapped screen's values. The
 * wrapper keeps its own activation subject, which fires separately from the wrapped screen's
 * stream.
 */
using System.Collections.Immutable;
using Assets.Code.Screens.enums;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine.EventSystems;

namespace Assets.Code.Screens {
  public class ForwardedScreen<A> : IScreen
  where A: IScreen {
    protected readonly A backing;
    readonly Subject<Unit> _onBecomeActive = new Subject<Unit>();
    public Observable<Unit> onBecomeActiveObs => _onBecomeActive;

    public ForwardedScreen(A backing) {
      this.backing = backing;
    }

    /// <summary>
    /// Unlike the other forwarded members this one is not virtual, so subclasses cannot change it.
    /// </summary>
    public bool backButtonEnabled(GameFlavor flavor) => backing.backButtonEnabled(flavor);
    public virtual string baseScreenName => backing.baseScreenName;
    public virtual string nameSuffix => backing.nameSuffix;
    public virtual UnityEngine.GameObject gameObject => backing.gameObject;
    public virtual bool useBackground => backing.useBackground;
    public virtual ScreensEnum screenType => backing.screenType;
    public virtual ImmutableList<ScreenTag> tags => backing.tags;
    public virtual bool handleBack() => backing.handleBack();
    public virtual bool onLeaveTo(IUsableScreen newScreen) => backing.onLeaveTo(newScreen);
    public virtual void onBecomeActive() {
      // The wrapped screen activates first, and then the wrapper's own subject fires.
      backing.onBecomeActive();
      _onBecomeActive.push(F.unit);
    }
    public virtual IRxVal<bool> blockScreenEvents => backing.blockScreenEvents;
  }
}

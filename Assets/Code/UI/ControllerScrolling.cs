/*
 * Turns controller trigger presses, and optionally pointer-at-edge directions from a
 * BorderScrolling, into one stream of (trigger, amount) scroll requests that are passed to an
 * OnTrigger callback. Init builds that merged stream up front, then follows the controller
 * connection state. On connect it subscribes and shows the container; on disconnect it drops the
 * subscription and hides the container. Repeated connect signals do not stack subscriptions,
 * because subscribe acts only when none is held.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.UI {
  /**
   * Note: You need to attach <see cref="BorderScrolling"/> for scrolling on edge
   * to work.
   * 
   * Listens for <see cref="InputController.Trigger"/>s
   * and on press triggers a selected <see cref="OnTrigger"/> action.
   * 
   * This component is designed for use with <see cref="InputController"/>
   * component. 
   */
  public class ControllerScrolling : MonoBehaviour {
    /// <summary>
    /// Receives the trigger that fired and how far to scroll; edge scrolling reports Left or Right
    /// with edgeScroll as the amount.
    /// </summary>
    public delegate void OnTrigger(InputController.Trigger trigger, float amount);
    
    [SerializeField] BorderScrollingOpt borderScrollingOpt;
    [SerializeField, NotNull] GameObject container;

    // Amount of pixel to offset
    [SerializeField] float triggerScroll = 50;
    [SerializeField] float edgeScroll = 25;

    [Serializable] public class BorderScrollingOpt : UnityOption<BorderScrolling> {}

    public class Init : IDisposable {
      public readonly ControllerScrolling backing;
      public readonly com.beltelor.LORVARELLib.Reactive.IObservable<Tpl<InputController.Trigger, float>> scrollObs;
      readonly Option<BorderScrolling.Init> borderScrolling;
      readonly OnTrigger onTrigger;

      public Init(
        ControllerScrolling backing, Camera canvasCamera, IRxVal<ScreenPosition> mouse,
        OnTrigger onTrigger
      ) {
        this.backing = backing;
        this.onTrigger = onTrigger;

        // Each tracked press is paired with triggerScroll, read at press time, so with the default
        // value a press gives (trigger, 50).
        var key = InputController.track(InputController.triggersList)
          .map(a => new Tpl<InputController.Trigger, float>(a, backing.triggerScroll));

        borderScrolling = backing.borderScrollingOpt.value.map(bs => new BorderScrolling.Init(bs, canvasCamera, mouse));

        // Without a BorderScrolling this falls back to an empty stream; otherwise TOP becomes Left
        // and every other direction becomes Right.
        var border =
          borderScrolling
            .fold<com.beltelor.LORVARELLib.Reactive.IObservable<BorderScrolling.Direction>>(Observable<BorderScrolling.Direction>.empty, bs => bs.direction)
            .map(dir => dir == BorderScrolling.Direction.TOP ? InputController.Trigger.Left : InputController.Trigger.Right)
            .map(a => new Tpl<InputController.Trigger, float>(a, backing.edgeScroll));

        scrollObs = key.join(border);

        // Drives setEnabled from the connection state for as long as the backing game object
        // lives.
        ControllerIsConnected.isConnected.subscribeWhileAlive(backing.gameObject, setEnabled);
      }

      public void setEnabled(bool enabled) {
        if (enabled) subscribe(); else unsubscribe();

        backing.container.SetActive(enabled);
      }

      void subscribe() {
        if (subscription.isNone) {
          // The scroll subscription and the border alpha subscription are joined into one, which
          // unsubscribe releases.
          subscription = scrollObs.subscribe(t => onTrigger(t._1, t._2)).join(
            borderScrolling.fold<ISubscription>(Subscription.empty, bs => bs.changeBordersAlpha())
          ).some();
        }
      }

      void unsubscribe() {
        foreach (var sub in subscription) sub.unsubscribe();
        // Resetting to None lets a later subscribe create a fresh subscription.
        subscription = Option<ISubscription>.None;
      }

      Option<ISubscription> subscription = Option<ISubscription>.None;

      public void Dispose() => unsubscribe();
    }
  }
}

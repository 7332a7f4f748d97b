/*
 * Turns InControl player actions into observable streams that are polled every frame. Each action,
 * paired with a value, yields that value on frames where the action is held, or only when it is
 * first pressed. Optional per-stream processing is applied before all streams are merged into one.
 * The shared default bindings and the trigger and d-pad action lists supply the pairs fed into
 * track.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using InControl;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.Components.Controller {
  [UsedImplicitly]
  [PublicAPI]
  public static class InputController {
    public enum Trigger : byte { Left, Right }
    public enum DPad : byte { Left, Up, Right, Down }
    
    public static readonly Duration TRIGGER_RESET_DURATION = new Duration(400);

    public static readonly PlayerActions playerActions = PlayerActions.createWithDefaultBindings();
    public static readonly ImmutableList<Tpl<PlayerAction, Trigger>> triggersList = 
      ImmutableList.Create(
        F.t(playerActions.leftTrigger, Trigger.Left),
        F.t(playerActions.rightTrigger, Trigger.Right)
      );
    public static readonly ImmutableList<Tpl<PlayerAction, DPad>> dpadList =
      ImmutableList.Create(
        F.t(playerActions.up, DPad.Up),
        F.t(playerActions.right, DPad.Right),
        F.t(playerActions.down, DPad.Down),
        F.t(playerActions.left, DPad.Left)
      );

    /// <summary>
    /// With holding true, a is emitted on every frame the control is pressed. With holding false,
    /// it is emitted only on the frame the press began.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<A> createStream<A>(IInputControl action, A a, bool holding = true) {
      return Observable.everyFrame.collect(
        _ => holding ? action.IsPressed.opt(a) : action.WasPressed.opt(a)
      );
    }

    /// <summary>
    /// Applies onceEvery with the timeout on real time to each input's stream separately, before
    /// merging, so one held input does not limit the others.
    /// </summary>
    public static com.beltelor.LORVARELLib.Reactive.IObservable<A> track<A>(
      IEnumerable<Tpl<PlayerAction, A>> inputs, Duration timeout
    ) => track(
      inputs, a => a.onceEvery(timeout, TimeScale.Realtime)
    );

    public static com.beltelor.LORVARELLib.Reactive.IObservable<A> track<A>(
      IEnumerable<Tpl<PlayerAction, A>> inputs,
      Fn<com.beltelor.LORVARELLib.Reactive.IObservable<A>, com.beltelor.LORVARELLib.Reactive.IObservable<A>> processStream = null,
      bool holding = true
    ) {
      // A null processor leaves each stream unchanged.
      processStream = processStream ?? (a => a);
      var streams = inputs.Select(input => 
        processStream(createStream(input._1, input._2, holding))
      ).ToList();
      // The streams are built eagerly with ToList before joining, so each input's processor runs
      // exactly once per call.
      return streams.joinAll();
    }
  }
}

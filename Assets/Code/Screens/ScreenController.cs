/*
 * Keeps track of the active screen and a stack of earlier screens. Construction starts on the
 * loading screen, reports a screen view, and polls every frame for Escape or the b action to go
 * back. A back press goes to an open modal dialog first, then the ignore hook, then the active
 * screen's own handleBack, and only then pops the history. changeScreen asks the old screen
 * through onLeaveTo whether to keep it in history. A screen that is not kept, or is left while
 * going back, is disposed if it is an IEphemeralScreen.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Assets.Code.Init;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Events;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using TypeSafe;

namespace Assets.Code.Screens
{
    public class ScreenController
    {
        /// <summary>
        /// Returning true swallows back presses. If none is given, the default always returns
        /// false.
        /// </summary>
        public delegate Boolean IgnoreBackClicks();
        readonly ScreensBinding.Init screens;
        readonly Stack<IUsableScreen> history = new Stack<IUsableScreen>();
        public readonly IRxVal<IUsableScreen> active;
        readonly IRxRef<IUsableScreen> _active;
        public readonly Subject<ScreenEvent> eventStream;
        readonly LORVARELAnalytics analytics;
        readonly IgnoreBackClicks ignoreBackPresses;

        public ScreenController(
                ScreensBinding.Init screens, LORVARELAnalytics analytics,
                Subject<ScreenEvent> eventStream, IgnoreBackClicks ignoreBackPresses = null
        ) {
            this.screens = screens;
            this.analytics = analytics;
            this.eventStream = eventStream;
            this.ignoreBackPresses = ignoreBackPresses ?? (() => false);
            _active = new RxRef<IUsableScreen>(screens.loading);
            // Read-only view of _active for outside code. Only this class changes the active
            // screen.
            active = _active.map(a => a);

            analytics.report(new AE_ScreenView(active.value.analyticsScreenName()));
            active.value.gameObject.SetActive(true);
            refresh();
            ASync.EveryFrame(update);
        }

        Boolean update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) || InputController.playerActions.b.WasPressed) {
                userClickedBack();
            }
            return true;
        }

        public void userClickedBack()
        {
            if (ModalDialog.handleBack() || ignoreBackPresses()) return;
            if (!_active.value.handleBack()) realBack();
        }

        /// <summary>
        /// Does nothing when the history is empty.
        /// </summary>
        public void realBack()
        {
            if (history.Count > 0) {
                changeScreen(history.Pop(), true);
            }
        }

        /// <summary>
        /// Pops until the given screen is reached. If it is not in the history, every entry is
        /// popped and the bottom one becomes active. Example: history [A, B] with C active and
        /// backTo(A) pops B, then A, and changes to A.
        /// </summary>
        public void backTo(IUsableScreen screen) =>
            backByPredicate(s => s != screen);

        public void backToTag(Fn<ImmutableList<ScreenTag>, Boolean> suitableScreenToGoTo)
        {
            // Going back one step first means the search starts from the previous screen, even if
            // the current screen already matches.
            realBack();
            backByPredicate(s => !suitableScreenToGoTo(s.tags));
        }
        
        public void backByPredicate(Func<IUsableScreen, bool> predicate)
        {
            // Screens popped along the way are dropped without onLeaveTo or dispose. Only the
            // final one is switched to.
            var current = _active.value;
            while (history.Count > 0 && predicate(current)) current = history.Pop();
            // Nothing changes if the predicate already fails for the active screen.
            if (current != _active.value) changeScreen(current, goingBack: true);
        }

        public void changeScreen(IUsableScreen screen) => changeScreen(screen, goingBack: false);
        void changeScreen(IUsableScreen screen, bool goingBack) 
        {
            var oldScreen = active.value;
            var newScreen = screen;

            // onLeaveTo is called even when going back, but its result only matters for forward
            // moves.
            var leavingOldScreen = oldScreen.onLeaveTo(newScreen);
            var addToHistory = !goingBack && leavingOldScreen;
            if (addToHistory) history.Push(oldScreen);
            else (oldScreen as IEphemeralScreen).opt().voreach(_ => _.Dispose());
            _active.value = screen;

            analytics.report(new AE_ScreenView(newScreen.analyticsScreenName()));
            newScreen.onBecomeActive();

            refresh();
        }

        /// <summary>
        /// Shows or hides the shared background to match the active screen's useBackground.
        /// </summary>
        void refresh() {
            screens.background.SetActive(_active.value.useBackground);
        }
    }
}

/*
 * Sets up the settings screen's buttons. Close and about clicks become events on the shared screen
 * event stream. The restore-purchases button stays hidden unless the app targets Android and the
 * billing check completes with a billing service. In that case the button is shown, and each click
 * reports an analytics event and then asks that service to restore purchases.
 */
using Assets.Code.Init;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens {
    public class SettingsScreen : ScreenBehaviour {
        [UsedImplicitly, SerializeField, NotNull] UIClickForwarder restorePurchases;
        [UsedImplicitly, SerializeField, NotNull] UIClickForwarder close;
        [UsedImplicitly, SerializeField, NotNull] UIClickForwarder noAds;
        [UsedImplicitly, SerializeField, NotNull] UIClickForwarder about;

        public class Init : DefaultScreen, IUsableScreen {
            readonly SettingsScreen backing;
            public UIClickForwarder close { get { return backing.close; } }
            public UIClickForwarder noAds { get { return backing.noAds; } }

            public Init(
                SettingsScreen backing,
                ITLPIAB iab,
                LORVARELAnalytics analytics,
                IObserver<ScreenEvent> eventStream
            ) : base(ScreensEnum.Settings) {
                this.backing = backing;
                // Hidden up front, so it stays off on non-Android platforms, while the billing
                // check is pending, and when billing turns out unsupported.
                backing.restorePurchases.gameObject.SetActive(false);
                if (AppUtils.targetPlatform == AppTargetPlatform.Android) {
                    iab.billingSupported.onComplete(iabOpt => {
                        // The loop body runs only when the option holds a billing service, so the
                        // click handler exists only if billing is supported.
                        foreach (var supportedIab in iabOpt) {
                            backing.restorePurchases.onClick.subscribe(_ => {
                                analytics.report(new AE_UIButtonClick("Restore purchases"));
                                supportedIab.restorePurchases();
                            });
                        }
                        // Shows the button exactly when a billing service was returned, matching
                        // whether the click handler was subscribed.
                        backing.restorePurchases.gameObject.SetActive(iabOpt.isSome);
                    });
                }
                // Close pushes the shared default back-click event, so it is handled like any
                // other back action.
                backing.close.onClick.subscribe(_ => eventStream.push(ScreenEventBackClicked.default_));
                backing.about.onClick.subscribe(_ => eventStream.push(ScreenEventAboutButtonClick.instance));
            }

            public override GameObject gameObject { get { return backing.gameObject; } }
        }
    }
}

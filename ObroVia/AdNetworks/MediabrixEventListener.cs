/*
 * Adapts callbacks of the MediaBrix Java IAdEventsListener interface into C# events, each carrying
 * the callback's string argument. One listener serves all MediaBrix ad types, so subscribers
 * compare the target string with their own zone before they act.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.android.app;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  // From https://mediabrix.zendesk.com/hc/en-us/articles/216262477-Unity-3d
  public class MediabrixEventListener : BaseAdListener, MediabrixAdEventListener {
    public MediabrixEventListener() : base("com.mediabrix.android.api.IAdEventsListener") { }

    public event Act<string> 
      apiInitialized, adRewardConfirmation, adClosed, adReady, adUnavailable, adShown, adClicked;

    /// <summary>
    /// onStarted is the only callback whose event name differs from the callback name, and it
    /// passes a status string rather than a target.
    /// </summary>
    [UsedImplicitly]
    private void onStarted(string status) =>
      invoke(() => apiInitialized, status);

    [UsedImplicitly]
    private void onAdRewardConfirmation(string target) =>
      invoke(() => adRewardConfirmation, target);

    [UsedImplicitly]
    private void onAdClosed(string target) =>
      invoke(() => adClosed, target);

    [UsedImplicitly]
    private void onAdReady(string target) =>
      invoke(() => adReady, target);

    [UsedImplicitly]
    private void onAdUnavailable(string target) =>
      invoke(() => adUnavailable, target);

    [UsedImplicitly]
    private void onAdShown(string target) =>
      invoke(() => adShown, target);

    [UsedImplicitly]
    private void onAdClicked(string target) =>
      invoke(() => adClicked, target);
  }
}

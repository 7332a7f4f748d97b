/*
 * Shows a popup for one cross-promoted game. Init fills the texts and icon, wires the install
 * button to analytics and the store URL, and loads one thumbnail per promo URL that fits a slot.
 * Each thumbnail, when clicked, swaps the large selected image. Every subscription and PromoImage
 * goes into a pooled list, which Dispose empties before hiding the popup. PromoImage fetches its
 * thumbnail at once but its main image only on first request, and on disposal it cancels pending
 * downloads or destroys the textures they produced.
 */
using System;
using System.Collections.Generic;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;
using Smooth.Pools;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Assets.Code.Screens.MoreGames {
  public class SelectedGamePopup : MonoBehaviour {
#pragma warning disable 649
    [SerializeField] ImageFromWWW selectedImageFromWww, icon;
    [SerializeField] List<ImageFromWWW> extraImages;
    [SerializeField] UIClickForwarder downloadButton;
    [SerializeField] [FormerlySerializedAs("closeButton")]
    UIClickForwarder _closeButton;
    public UIClickForwarder closeButton => _closeButton;
    [SerializeField] Text gameName, tagLine, description;
#pragma warning restore 649

    public class Init : IDisposable {
      public readonly LORVARELMoreGamesScreen.BackButtonBehavior backBehavior;
      /// <summary>
      /// Lists are reused across Init instances, and the pool's reset delegate clears each list.
      /// </summary>
      static readonly Pool<List<IDisposable>> disposablePool = 
        new Pool<List<IDisposable>>(() => new List<IDisposable>(), _ => _.Clear());
      readonly SelectedGamePopup instance;
      readonly XPromoGridButtonSettings buttonSetting;
      readonly LORVARELAnalytics analytics;
      readonly List<IDisposable> disposable;

      public Init(
        SelectedGamePopup instance, XPromoGridButtonSettings buttonSetting, 
        com.beltelor.LORVARELLib.Concurrent.Future<Texture2D> iconTexture,
        LORVARELAnalytics analytics, LORVARELMoreGamesScreen.BackButtonBehavior backBehavior
      ) {
        this.instance = instance;
        this.buttonSetting = buttonSetting;
        this.analytics = analytics;
        this.backBehavior = backBehavior;
        // Holds every subscription and PromoImage created below, so that Dispose can release them
        // together.
        disposable = disposablePool.Borrow();

        report(AE_XPromo_Game.Kind.Opened);
        disposable.Add(instance.downloadButton.onClick.subscribe(_ => {
          // The tracking query is appended to gameUrl with '&' only after the install click has
          // been reported.
          var query = GooglePlayTracking.queryStringPart(GeneratedBuildInfo.productShortName, "xpromo_window");
          report(AE_XPromo_Game.Kind.ClickedInstall);
          Application.OpenURL($"{Str.s(buttonSetting.gameUrl)}&{query}");
        }));
        instance.gameName.text = buttonSetting.name;
        instance.tagLine.text = buttonSetting.tagLine;
        instance.description.text = buttonSetting.description;

        new ImageFromWWW.Init(instance.icon, iconTexture).forSideEffects();
        var urls = buttonSetting.promoImageUrls;
        if (urls.Length != 0) {
          // Fills slots up to the smaller count: with 5 URLs and 3 slots, only URLs 0–2 are
          // loaded.
          for (var idx = 0; idx < urls.Length && idx < instance.extraImages.Count; idx++) {
            var promo = new PromoImage($"{idx}", urls[idx]);
            disposable.Add(promo);
            var extra = new ImageFromWWW.Init(instance.extraImages[idx], promo.thumbnail.asNonCancellable().dropError());
            // Each call builds a new Init on the shared selected image. Reading promo.main starts
            // the download on the first call, and later calls reuse that same future.
            Action select = () => new ImageFromWWW.Init(instance.selectedImageFromWww, promo.main.get.asNonCancellable().dropError()).forSideEffects();
            // The first promo image is selected at once, so its full-size download starts
            // immediately.
            if (idx == 0) select();
            disposable.Add(extra.uiClickForwarder.onClick.subscribe(_ => select()));
            instance.extraImages[idx].gameObject.SetActive(true);
          }
          // Hides the unused slots: with 2 URLs and 4 slots, slots 2 and 3 are hidden. The loop
          // does not run when the URLs outnumber the slots.
          for (var idx = urls.Length; idx < instance.extraImages.Count; idx++) {
            instance.extraImages[idx].gameObject.SetActive(false);
          }
        }
        else foreach (var extra in instance.extraImages) extra.gameObject.SetActive(false);
        // The large preview is shown only when there is at least one promo image to select.
        instance.selectedImageFromWww.gameObject.SetActive(urls.Length != 0);

        instance.gameObject.SetActive(true);
      }

      void report(AE_XPromo_Game.Kind kind) => 
        analytics.report(new AE_XPromo_Game(kind, buttonSetting.bundleIdentifier));

      public void Dispose() {
        foreach (var disposable in disposable) {
          disposable.Dispose();
        }
        // The list goes back to the pool only after all its items are disposed, because the pool
        // clears it on release.
        disposablePool.Release(disposable);
        instance.gameObject.SetActive(false);
      }
    }
  }

  public class PromoImage : IDisposable {
    public readonly string name;
    public readonly Cancellable<Future<Either<Cancelled, Either<WWWError, Texture2D>>>> thumbnail;
    /// <summary>
    /// Wrapped in a lazy value so the full-size image is downloaded only after it is first
    /// requested.
    /// </summary>
    public readonly LazyVal<Cancellable<Future<Either<Cancelled, Either<WWWError, Texture2D>>>>> main;

    public PromoImage(
      string name, 
      Cancellable<Future<Either<Cancelled, Either<WWWError, Texture2D>>>> thumbnail,
      LazyVal<Cancellable<Future<Either<Cancelled, Either<WWWError, Texture2D>>>>> main
    ) {
      this.name = name;
      this.thumbnail = thumbnail;
      this.main = main;
    }

    public PromoImage(string name, PromoImageUrls urls) : this(
      name, PromoImageFetcher.fetch(urls.thumbnail), 
      F.lazy(() => PromoImageFetcher.fetch(urls.main))
    ) { }

    public void Dispose() {
      dispose(nameof(thumbnail), thumbnail);
      // Checking initialized keeps disposal from starting a main download that was never
      // requested.
      if (main.initialized) dispose(nameof(main), main.get);
    }

    void dispose(string name, Cancellable<Future<Either<Cancelled, Either<WWWError, Texture2D>>>> gc) {
      var logOpt = Option<Act<string>>.None;
      if (com.beltelor.LORVARELLib.Logger.Log.isDebug) {
        var log = com.beltelor.LORVARELLib.Logger.Log.defaultLogger.withScope($"{nameof(PromoImage)}#{nameof(dispose)}({this.name}.{name})");
        logOpt = F.some(new Act<string>(s => log.debug(s)));
      }
      foreach (var log in logOpt) log($"Trying to cancel");
      // When cancel returns false, the download can no longer be stopped, so any texture it
      // produced is destroyed instead.
      if (gc.cancel()) {
        foreach (var log in logOpt) log($"Cancelled");
      }
      else {
        foreach (var log in logOpt) log($"Can't cancel, trying to dispose");
        // Unwraps the value through both Eithers, so a cancelled or failed result gives nothing to
        // destroy.
        foreach (var texture in gc.value.value.flatMap(_ => _.rightValue.flatMap(__ => __.rightValue))) {
          foreach (var log in logOpt) log($"Disposing of {texture}");
          UnityEngine.Object.Destroy(texture);
        }
      }
    }
  }
}

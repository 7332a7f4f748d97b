/*
 * Holds, in read-only fields, the models, purchase flags, ads future, screens, store, analytics
 * and dialog services used when setting up purchases. The secondary constructor draws them from
 * the main controller's init args and the screens part, so the car models, world models and
 * purchase flag are the ones ModelsInitPart built.
 */
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Factories;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components;
using Assets.Code.GameType;
using System.Collections.Immutable;

namespace Assets.Code.Init {
  public class PurchasesInitPartArgs {
    public readonly ImmutableArray<CarsSkinModel> cModels;
    public readonly ImmutableArray<WorldModel> wModels;
    public readonly IRxVal<bool> anythingEverPurchased;
    public readonly IRxVal<bool> unlockedAll;
    public readonly Future<LORVARELAds> adsF;
    /// <summary>
    /// Read through the screens on each access, so it returns the settings screen's current no-ads
    /// forwarder.
    /// </summary>
    public UIClickForwarder noAds => screens.settings.noAds;
    public readonly ScreensBinding.Init screens;
    public readonly GameIAPs iaps;
    public readonly ITLPIAB lorvarelIab;
    public readonly ScreensInitPart screensInitPart;
    public readonly LORVARELAnalytics analytics;
    public readonly DialogFactory dialogFactory;

    public readonly Future<Unit> noAdsDisabled;

    public PurchasesInitPartArgs(
      ImmutableArray<CarsSkinModel> cModels, ImmutableArray<WorldModel> wModels,
      IRxVal<bool> anythingEverPurchased, IRxVal<bool> unlockedAll,
      Future<LORVARELAds> adsF, GameIAPs iaps, ITLPIAB lorvarelIab,
      ScreensInitPart screensInitPart, LORVARELAnalytics analytics, DialogFactory dialogFactory,
      Future<Unit> noAdsDisabled
    ) {
      this.cModels = cModels;
      this.wModels = wModels;
      this.anythingEverPurchased = anythingEverPurchased;
      this.unlockedAll = unlockedAll;
      this.adsF = adsF;
      // Screens come from the screens part instead of a separate argument, so both fields start
      // from the same part.
      this.screens = screensInitPart.screens;
      this.iaps = iaps;
      this.lorvarelIab = lorvarelIab;
      this.screensInitPart = screensInitPart;
      this.analytics = analytics;
      this.dialogFactory = dialogFactory;
      this.noAdsDisabled = noAdsDisabled;
    }

    /// <summary>
    /// ModelsInitPart's somethingEverPurchased becomes anythingEverPurchased here, and the ads
    /// field takes the future held by args.ads.
    /// </summary>
    public PurchasesInitPartArgs(MainControllerInitArgs args, GameIAPs gameIAPs, ScreensInitPart screensPart)
      : this(
        args.commonArgs.modelsInitPart.cModels, args.commonArgs.modelsInitPart.wModels,
        args.commonArgs.modelsInitPart.somethingEverPurchased, args.unlockedAll,
        args.ads.future, gameIAPs, args.iab, screensPart,
        args.analytics, args.dialogFactory, args.noAdsDisabled
      ) { }
  }
}

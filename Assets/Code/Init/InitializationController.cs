/*
 * Builds the game's shared services in a fixed order: the ads and analytics wrapper, in-app
 * purchases, models, ads, cross-promotion and a debug console hook. It then passes them, packed
 * into argument objects, to the main controller that matches the game data type. Purchases come
 * first because the models take `iab` and `unlockedAll`. The models come before ads because ads
 * read the current value of `models.somethingEverPurchased`. The coroutine finishes only after the
 * selected controller's own init enumerator has run, because it is yielded as a nested coroutine.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.GameType;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Components.MouseCursor;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using System.Collections.Immutable;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Factories;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Init {
  public static class InitializationController {
    public static IEnumerator init(
      StageReporting<InitStageName> stageReporting, Main main,
      ObroViaLoader.IParseConfigsStageResult<GameConfigCommon, IImmediateConfig> parsed,
      LORVARELAnalytics analytics, LORVARELAnalyticsSettings analyticsSettings, ITiming timing, ILog log,
      Camera canvasCamera, ControllerMouseCursor.Init controllerMouseCursor, IRxRef<bool> cmcInScreens,
      Option<Age> age, Option<Gender> gender, DataCollectionAllowed dataCollectionAllowed,
      ScreenController.IgnoreBackClicks ignoreBackPresses, Option<SweetPricingInit> sweetPricing,
      Option<GreedyGamePromotion.Init> ggPromotion
    ) {
      var gameData = main.gameData;
      // Runs first so that `AnalyticsOnTrigger.analytics` is set before anything built below is
      // created.
      var obroVia = initObroVia(parsed.lorvarelCfgSubsystem.future, analytics, analyticsSettings, timing);
      var dialogFactory = new DialogFactory(main.canvasForeground, gameData.gamePrefabs.dialogPrefab);
      registerToDConsole(main, log, dialogFactory);

      // This flat IAP list is only used to turn the optional sweet pricing init into its
      // initialized form.
      var iaps = gameData.allIAPs().Select(_ => _.iap).ToImmutableArray();
      ITLPIAB iab = new TLPIAB(PurchasesInitPart.iabOptions(), sweetPricingToInitialized(sweetPricing, iaps));
      // The full-game purchase state is shared by the models and the controller args, so both see
      // the same unlock source.
      var unlockedAll = iab.purchaseState(gameData.gameIAPs.fullGame);
      var models = new ModelsInitPart(gameData, iab, unlockedAll, analytics, timing, ggPromotion);

      // Only the editor passes a dialog-based ads object; device builds pass None.
      // `somethingEverPurchased.value` is read once here, so ads get the value as it stands at
      // this moment.
      var ads = parsed.initLORVARELAds(
        obroVia, timing.some(),
        Application.isEditor ? new GameEditorLORVARELAds(dialogFactory).some<LORVARELAds>() : Option<LORVARELAds>.None,
        new AdTargetingData(age, gender), log, analytics, models.somethingEverPurchased.value
      );
      var xPromo = DelayedInitSubsystem.a<TLPXPromoConfig, TLPXPromoStatefulConfig>(
        parsed.lorvarelXPromoCfgSubsystem.tryInit, cfg => new TLPXPromoStatefulConfig(cfg).some(),
        nameof(TLPXPromoStatefulConfig), log, analytics
      );
      // With `Parts.obrovia_ads` set, this future is left unfulfilled. Otherwise it is already
      // completed with unit.
      var noAdsDisabled = Parts.obrovia_ads ? Future<Unit>.unfulfilled : Future.successful(F.unit);

      var commonArgs = new MainControllerCommonArgs(
        stageReporting, gameData, main.background, main.menuTerrain, main.backgroundAudio, models, canvasCamera,
        controllerMouseCursor, cmcInScreens, dataCollectionAllowed, main.gyroBackgroundParent
      );
      var args = new MainControllerInitArgs(
        main.screens, iab, main.rateUs, main.additionalButtonsPanel, main.offerwallButtonPositions, unlockedAll,
        analytics, ads, parsed.lorvarelCfgSubsystem, parsed.immediateConfigs.gameCommon, dialogFactory,
        noAdsDisabled, xPromo, main.coinCollectSound, new Subject<ScreenEvent>(), commonArgs,
        models.somethingEverPurchased, ignoreBackPresses, main.adNetIdentifierFields, ggPromotion
      );

      var gameConfig = parsed.immediateConfigs.game;
      // `as` yields null for a non-matching type, so at most one branch below runs, checked in the
      // order FKR, Advanced, Pony.
      var fkr = gameData as DataForGameTypeFKR;
      var advanced = gameData as DataForGameTypeAdvanced;
      var pony = gameData as DataForGameTypePony;
      // The config casts assume the immediate config matches the data type; a mismatch throws at
      // the cast. Pony takes no game config. An unknown type only logs an error and the coroutine
      // ends without yielding.
      if (fkr) yield return MainControllerFKRs.init(args, (FKRsGameConfig) gameConfig, fkr);
      else if (advanced) yield return MainControllerAdvanced.init(args, (AdvancedMotoGameConfig) gameConfig, advanced);
      else if (pony) yield return MainControllerPony.init(args, pony);
      else log.error($"Unknown game data type: {gameData.GetType()}");
    }

    /// <summary>
    /// In the editor, a sweet pricing init is rebuilt from the result of
    /// `EditorSweetPricingCreator.a` and the original `storeId`. An empty result makes the whole
    /// value None. Either way, `toInitialized` then runs with the IAP list, and a None input stays
    /// None.
    /// </summary>
    private static Option<SweetPricingInitialized> sweetPricingToInitialized(
      Option<SweetPricingInit> sweetPricingInitOpt,
      ImmutableArray<IAP> iaps
    ) {
      return (
        Application.isEditor
          ? sweetPricingInitOpt.SelectMany(
            original =>
              EditorSweetPricingCreator.a(original.agent, iaps),
              (original, editor) => new SweetPricingInit(editor, original.storeId)
          )
          : sweetPricingInitOpt
      ).flatMap(_ => _.toInitialized(iaps));
    }

    static void registerToDConsole(
      Main main, ILog log, DialogFactory dialogFactory
    ) {
      // The commands are registered in the `onShow` handler, so registration runs each time the
      // console is shown. The lambdas capture `main`, `log` and `dialogFactory` for later use.
      DConsole.instance.onShow += dc => {
        var c = dc.registrarFor("DialogFactory");
        c.register("Show RateUs", () => main.rateUs.show(true));
        c.register("Short info dialog",
          () => dialogFactory.createShortInfo("Works fine!", "Close", ModalDialog.ButtonColor.ORANGE)
        );
        // The steps are declared backwards because each Next button needs the following step's
        // action to exist already. Only Step 1 is opened directly, and each Close button carries a
        // null action.
        c.register("Chained dialog", () => {
          Act<string> step5 = input =>
            ModalDialog.run(
              $"Step 5\n\n{input}", new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.GREEN, null).thiz().t<ModalDialog.ButtonData>(),
              dialogFactory.pool, ModalDialog.BA_NoOp.instance
            );
          Action step4 = () =>
            ModalInputDialog.runInput(
              "Step 4", "Input things",
              F.these(
                new ModalInputDialog.ButtonData("Close", ModalDialog.ButtonColor.ORANGE, null),
                new ModalInputDialog.ButtonData("Next", ModalDialog.ButtonColor.GREEN, input =>
                  new ModalDialog.BA_Code(() => {
                    // The text typed in Step 4 is logged and then shown in Step 5's message.
                    log.debug($"Dialog input: {input}");
                    step5(input);
                  })
                )
              ), dialogFactory.pool, ModalDialog.BA_NoOp.instance
            );
          Action step3 = () =>
            ModalDialog.run("Step 3",
              F.these(
                new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.ORANGE, null),
                new ModalDialog.ButtonData("Next", ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(step4))
              ), dialogFactory.pool, ModalDialog.BA_NoOp.instance
            );
          Action step2 = () =>
            ModalDialog.run("Step 2",
              F.these(
                new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.ORANGE, null),
                new ModalDialog.ButtonData("Next", ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(step3))
              ), dialogFactory.pool, ModalDialog.BA_NoOp.instance
            );
          ModalDialog.run("Step 1",
            F.these(
              new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.ORANGE, null),
              new ModalDialog.ButtonData("Next", ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(step2))
            ), dialogFactory.pool, ModalDialog.BA_NoOp.instance
          );
        });
      };
    }

    static com.beltelor.ObroVia.ObroVia initObroVia(
      Future<LORVARELConfig> lorvarelConfig, LORVARELAnalytics analytics,
      LORVARELAnalyticsSettings analyticsSettings, ITiming timing
    ) {
      // The ObroVia wrapper is built from the config future, the analytics objects and `timing`,
      // plus the fixed literals `false` and `-1`. Its analytics instance is then stored in the
      // static `AnalyticsOnTrigger.analytics`.
      var obroVia = new com.beltelor.ObroVia.ObroVia(
        false, lorvarelConfig, analytics, analyticsSettings, timing.some(), -1
      );
      AnalyticsOnTrigger.analytics = obroVia.analytics;
      return obroVia;
    }

    // ReSharper disable once UnusedMember.Local
    static void initChartboost() { }
  }
}

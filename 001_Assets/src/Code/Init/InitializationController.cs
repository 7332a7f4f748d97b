using System;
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
      DConsole.instance.onShow += dc => {
        var c = dc.registrarFor("DialogFactory");
        c.register("Show RateUs", () => main.rateUs.show(true));
        c.register("Short info dialog",
          () => dialogFactory.createShortInfo("Works fine!", "Close", ModalDialog.ButtonColor.ORANGE)
        );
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

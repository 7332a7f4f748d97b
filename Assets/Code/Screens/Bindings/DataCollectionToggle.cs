/*
 * Binds the data-collection toggle to its setting, with a confirmation dialog only when turning it
 * off.
 */
using Assets.Code.Models;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Factories;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using static com.beltelor.LORVARELLib.Logger.Log;

namespace Assets.Code.Screens.Bindings {
  public class DataCollectionToggle : ToggleBinding {
    DataCollectionToggle() {}

    /// <summary>
    /// Wiring is set up by constructing Init with the toggle and a dialog factory; the private
    /// toggle constructor leaves this as the only code that sets it up.
    /// </summary>
    public class Init {
      readonly DataCollectionToggle backing;

      static IRxRef<bool> setting => Settings.userAllowsDataCollection;

      public Init(DataCollectionToggle backing, DialogFactory dialogFactory) {
        this.backing = backing;
        backing.setEnabled(setting.value);

        // While the setting is on, a click asks for confirmation and turns it off only on "Yes",
        // then shows a restart notice; while it is off, a click turns it on at once.
        backing.uiClick.subscribe(_ => {
          if (setting.value) {
            var f = dialogFactory.createQuestion(
                "Are you sure you want to opt-out of data collection?\n\n" +
                "You will get less relevant advertisments which may affect your experience.",
                "Yes", "No", new Vector2(950, 300)
            );
            f.onComplete(yes => {
              if (yes) {
                setEnabled(false);
                dialogFactory.createShortInfo(
                    "Opt-out successful.\n\n" +
                    "Please restart the game for it to fully take effect.",
                    "Close", ModalDialog.ButtonColor.ORANGE,
                    FloatingWindow.DEFAULT_SIZE.withY(400), null
                );
              }
            });
          }
          else setEnabled(true);
        });
      }

      /// <summary>
      /// Writes the setting first and then updates the toggle's visuals, so both stay in step.
      /// </summary>
      void setEnabled(bool enabled) {
        setting.value = enabled;
        if (isDebug) rdebug($"{nameof(DataCollectionToggle)} clicked, enabled = {enabled}", backing);
        backing.setEnabled(enabled);
      }
    }
  }
}

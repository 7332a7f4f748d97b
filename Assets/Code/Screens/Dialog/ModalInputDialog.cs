/*
 * Variant of ModalDialog whose buttons map a string to the action to run, instead of holding a
 * fixed action. runInput builds the binding with the input-field setup but reuses the base setup,
 * so back handling, the open-dialog list and the slide animations behave as they do for plain
 * dialogs.
 */
using System;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.Screens.Dialog {
  public class ModalInputDialog : ModalDialog {
    public new struct ButtonData {
      public readonly ButtonCommonData common;
      public readonly Fn<string, ButtonAction> action;

      public ButtonData(ButtonCommonData common, Fn<string, ButtonAction> action = null) {
        this.common = common;
        // A null mapper becomes one that ignores the string and yields BA_NoOp.instance, so action
        // is never null.
        this.action = action ?? (_ => BA_NoOp.instance);
      }

      public ButtonData(string text, ButtonColor color, Fn<string, ButtonAction> action = null) :
        this(new ButtonCommonData(text, color), action)
      {}
    }

    protected ModalInputDialog(GameObjectPool<DialogBinding> pool, Vector2 size, ButtonAction closeAction) : 
      base(pool, size, closeAction) {}

    public static ModalInputDialog runInput(
      string text, string placeholderText, These<ButtonData, ButtonData> buttons, GameObjectPool<DialogBinding> pool,
      ButtonAction closeAction, bool showClose = false, Vector2 size = default(Vector2)
    ) {
      var md = new ModalInputDialog(pool, size, closeAction);
      setup(md, md.binding.setupForModalInputDialog(text, placeholderText, buttons, showClose, closeAction));
      return md;
    }
  }
}

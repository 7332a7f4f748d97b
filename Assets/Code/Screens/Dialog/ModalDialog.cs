/*
 * Runs modal dialogs on pooled bindings and keeps a static list of the open ones, so a back press
 * can close the newest. setup merges the binding's button stream with the dialog's own back
 * subject. Whichever action arrives runs its callback if it is a BA_Code, slides the dialog out
 * and drops it from the list. Button actions are plain data: only BA_Code carries behaviour, and
 * any other action just closes the dialog.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Collection;
using DG.Tweening;
using TypeSafe;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Code.Screens.Dialog {
  public partial class ModalDialog : FloatingWindow {
    /// <summary>
    /// Returns false when no dialog is open. Otherwise it feeds the newest dialog's close action
    /// through its back subject. That dialog then closes and leaves the list by the same path as a
    /// button click.
    /// </summary>
    public static bool handleBack() {
      if (dialogList.Count == 0) return false;
      else {
        var md = dialogList[dialogList.Count - 1];
        md.onBack.push(md.closeAction);
        return true;
      }
    }

    static readonly List<ModalDialog> dialogList = new List<ModalDialog>();

    /// <summary>
    /// A data structure that defines a button.
    /// </summary>
    public struct ButtonCommonData {
      public readonly string text;
      public readonly ButtonColor color;

      public ButtonCommonData(string text, ButtonColor color) {
        this.text = text;
        this.color = color;
      }
    }

    /// <summary>
    /// A data structure that combines a common button data with an action that this button
    /// is going to execute.
    /// </summary>
    public struct ButtonData {
      public readonly ButtonCommonData common;
      public readonly ButtonAction action;

      public ButtonData(ButtonCommonData common, ButtonAction action = null) {
        this.common = common;
        // A null action becomes BA_NoOp.instance, so action is never null and the button still
        // closes the dialog.
        this.action = action ?? BA_NoOp.instance;
      }

      public ButtonData(string text, ButtonColor color, ButtonAction action = null) : this(
        new ButtonCommonData(text, color), action
      ) {}
    }

    public abstract class ButtonAction {}

    /// <summary>
    /// A non-abstract action that does not do anything.
    /// </summary>
    public class BA_NoOp : ButtonAction {
      BA_NoOp() { }
      public static readonly BA_NoOp instance = new BA_NoOp();
    }

    /// <summary>
    /// An action that executes given callback when activated.
    /// </summary>
    public class BA_Code : ButtonAction {
      public readonly Action onClick;

      public BA_Code(Action onClick) {
        this.onClick = onClick;
      }
    }

    public enum Button {
      CLOSE, BUTTON1, BUTTON2
    }

    public enum ButtonColor {
      GREEN, ORANGE
    }
    
    ISubscription subscription;
    readonly Subject<ButtonAction> onBack = new Subject<ButtonAction>();
    readonly ButtonAction closeAction;

    public com.beltelor.LORVARELLib.Reactive.IObservable<ButtonAction> onButton { get; private set; }

    protected ModalDialog(
      GameObjectPool<DialogBinding> pool, Vector2 size, ButtonAction closeAction
    ) : base(pool, size) {
      this.closeAction = closeAction;
    }

    public static ModalDialog run(
      string text, These<ButtonData, ButtonData> buttons, GameObjectPool<DialogBinding> pool, 
      ButtonAction closeAction, bool showClose = false, Vector2 size = default(Vector2)
    ) {
      var md = new ModalDialog(pool, size, closeAction);
      setup(md, md.binding.setupForModalDialog(text, buttons, showClose, closeAction));
      return md;
    }
    
    protected static void setup(
      ModalDialog md, com.beltelor.LORVARELLib.Reactive.IObservable<ButtonAction> onButton
    ) {
      md.onButton = onButton;
      // The dialog removes itself from dialogList inside this handler, so a back press handled by
      // handleBack pops exactly the dialog it targeted.
      md.subscription = onButton.join(md.onBack).subscribe(action => {
        (action as BA_Code)?.onClick();
        md.close();
        dialogList.Remove(md);
      });
      
      md.startAnimation();
      dialogList.Add(md);
    }

    /// <summary>
    /// From() makes the dialog slide in from local Y 1000 to its laid-out position. SetUpdate(true)
    /// keeps the tween running while the time scale is zero.
    /// </summary>
    void startAnimation() =>
      gameObject.transform.DOLocalMoveY(1000, binding.animationDuration).SetUpdate(true).From();

    void close() {
      // Unsubscribing first stops clicks made during the slide-out from triggering the handler
      // again. Dispose returns the binding to the pool only after the tween ends.
      subscription.unsubscribe();
      binding.overlay.gameObject.SetActive(false);
      gameObject.transform.DOLocalMoveY(-1000, binding.animationDuration).SetUpdate(true)
        .OnComplete(Dispose);
    }
  }
}

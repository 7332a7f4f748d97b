/*
 * Owns the pool of dialog bindings and offers shortcuts that build common modal dialogs through
 * ModalDialog.run. The pool instantiates the prefab when it needs a new binding. Its other
 * callbacks parent a binding under defaultParent without keeping world position, and deactivate
 * it. The Future overload of createQuestion turns the two-button question into a bool: yes
 * completes it with true, no with false.
 */
using System;
using Assets.Code.Screens.Dialog;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using static Assets.Code.Screens.Dialog.ModalDialog;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.Screens.Factories {
  public class DialogFactory {
    public readonly GameObjectPool<DialogBinding> pool;

    public DialogFactory(RectTransform defaultParent, DialogBinding dialogPrefab) {
      pool = GameObjectPool.a(new GameObjectPool.Init<DialogBinding>("Dialog pool", 
        () => UnityEngine.Object.Instantiate(dialogPrefab),
        binding => binding.gameObject.transform.SetParent(defaultParent, false),
        binding => binding.gameObject.SetActive(false),
        true, null
      ));
    }

    public ModalDialog createQuestion(string text, ButtonData yesData, ButtonData noData, Vector2 size = default(Vector2)) =>
      run(text, these(noData, yesData), pool, BA_NoOp.instance, false, size);

    public Future<bool> createQuestion(string text,
      string yesText = "Yes", string noText = "No", Vector2 size = default(Vector2)
    ) => Future<bool>.async(p => createQuestion(text,
      new ButtonData(yesText, ButtonColor.GREEN, new BA_Code(() => p.tryComplete(true))),
      new ButtonData(noText, ButtonColor.ORANGE, new BA_Code(() => p.tryComplete(false))),
      size
    ));

    /// This dialog can only be canceled by pressing button.
    public ModalDialog createShortInfo(
      string text, string buttonText = "Close", ButtonColor color = ButtonColor.ORANGE, Vector2 size = default(Vector2),
      ButtonAction action = null
    ) {
      // A null action becomes BA_NoOp, so the single button only closes the dialog.
      action = action ?? BA_NoOp.instance;
      return run(text, new ButtonData(buttonText, color, action).thiz().t<ButtonData>(), pool, BA_NoOp.instance, false, size);
    }
  }
}

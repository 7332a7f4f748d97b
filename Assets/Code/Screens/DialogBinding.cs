/*
 * Configures one dialog prefab for three uses: a floating message with every control hidden, a
 * modal dialog with one or two buttons, and a modal dialog with a text input. In the input
 * version, the typed text is passed into each button's action. Both modal setups delegate to a
 * generic method that takes extractor functions for each button data type and styles the buttons
 * by colour. It merges clicks from the main, close and optional second button into one observable
 * of actions.
 */
using System;
using Assets.Code.Screens.Dialog;
using static Assets.Code.Screens.Dialog.ModalDialog;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens {
  public class DialogBinding : MonoBehaviour {
    [SerializeField, FormerlySerializedAs("overlay")] GameObject _overlay;
    [SerializeField] Text text;
    [SerializeField] GameObject closeButton, button1, button2;
    [SerializeField] Sprite greenSprite, orangeSprite;
    [SerializeField] Color greenColor, orangeColor;
    [SerializeField] InputField input;
    
    /// <summary>
    /// Exposed read-only through animationDuration. FormerlySerializedAs keeps values saved under
    /// the old field name.
    /// </summary>
    [SerializeField, FormerlySerializedAs("animationDuration")] float _animationDuration = .4f;

    public GameObject overlay => _overlay;
    public float animationDuration => _animationDuration;

    void commonSetup(string body) {
      text.text = body;
    }

    public void setupForFloatingWindow(string body) {
      commonSetup(body);
      overlay.SetActive(false);
      closeButton.SetActive(false);
      button1.SetActive(false);
      button2.SetActive(false);
      input.gameObject.SetActive(false);
    }

    public com.beltelor.LORVARELLib.Reactive.IObservable<ButtonAction> setupForModalDialog(
      string body, 
      These<ButtonData, ButtonData> buttons, bool showClose, ButtonAction closeAction
    ) {
      return setupForModalDialog(
        body, buttons, showClose, closeAction, false, b => b.common, b => b.action
      ); 
    }

    public com.beltelor.LORVARELLib.Reactive.IObservable<ButtonAction> setupForModalInputDialog(
      string body, string inputPlaceholder,
      These<Dialog.ModalInputDialog.ButtonData, Dialog.ModalInputDialog.ButtonData> buttons, bool showClose,
      ButtonAction closeAction
    ) {
      input.placeholder.GetComponent<Text>().text = inputPlaceholder;
      // Cleared on each setup so text from an earlier dialog does not carry over.
      input.text = "";
      return setupForModalDialog(
        body, buttons, showClose, closeAction, true, b => b.common, 
        b => b.action(input.text)
      );
    }
    
    public com.beltelor.LORVARELLib.Reactive.IObservable<ButtonAction> setupForModalDialog<BtnData>(
      string body, 
      These<BtnData, BtnData> buttons, bool showClose, ButtonAction closeAction, 
      bool showInput, Fn<BtnData, ButtonCommonData> extractCommonData,
      Fn<BtnData, ButtonAction> extractAction
    ) {
      commonSetup(body);
      overlay.SetActive(true);
      closeButton.SetActive(showClose);
      input.gameObject.SetActive(showInput);
      // t._1 is used as the main button's data and t._2 as optional second-button data.
      var t = buttons.asTuple();

      button1.SetActive(true);
      // The second button is visible only when its data is present.
      button2.SetActive(t._2.isSome);
      
      setupButton(button1, extractCommonData(t._1));
      var button2Clicks = 
        t._2.map(btnData => {
          setupButton(button2, extractCommonData(btnData));
          // Styling runs inside the map, so button2 is configured only when data exists, and the
          // result is an optional click stream.
          return button2.uiClick().map(_ => extractAction(btnData));
        });
      var mainClick = button1.uiClick().map(_ => extractAction(t._1));
      // Close clicks map to closeAction. This stream is joined even when showClose hides the
      // button.
      var popupListSelect = mainClick.join(closeButton.uiClick().map(_ => closeAction));
      // Iterates over the zero-or-one optional stream to join the second button's clicks in.
      foreach (var m in button2Clicks) popupListSelect = popupListSelect.join(m);
      return popupListSelect;
    }

    void setupButton(GameObject button, ButtonCommonData data) {
      var text = button.GetComponentInChildren<Text>();
      text.text = data.text;
      // Any colour other than GREEN gets the orange text colour and sprite.
      text.color = data.color == ButtonColor.GREEN ? greenColor : orangeColor;
      button.GetComponent<Image>().sprite = data.color == ButtonColor.GREEN ? greenSprite : orangeSprite;
    }
  }
}

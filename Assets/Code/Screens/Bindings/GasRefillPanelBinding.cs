/*
 * Manages the fuel refill panel: it shows either the free-refill button or the paid and video
 * buttons, and hides itself once fuel is full.
 */
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Bindings {
  public class GasRefillPanelBinding : MonoBehaviour, IAdvancedScreenElement {
    public Text timeUntilRefill;
    public UIClickForwarder freeRefill;
    public UIClickForwarder buyRefill;
    public UIClickForwarder watchVideo;
    public GameObject closeButton;

    public void freeRefillEnabled(bool enabled) {
      this.freeRefill.gameObject.SetActive(enabled);
      this.buyRefill.gameObject.SetActive(!enabled);
      this.watchVideo.gameObject.SetActive(!enabled);
    }
    
    /// <summary>
    /// freeRefills is read once here, so later changes to it do not switch the buttons; the fuel
    /// subscription lasts while this object is alive and hides the panel when fuel reaches maxFuel.
    /// </summary>
    public void initAdvanced(AdvancedGameModel model) {
      freeRefillEnabled(model.freeRefills);
      model.currentFuel.subscribeWhileAlive(gameObject, fuel => {
        if (fuel >= model.maxFuel) hide();
      });
    }

    public void show() => gameObject.SetActive(true);
    public void hide() => gameObject.SetActive(false);
  }
}

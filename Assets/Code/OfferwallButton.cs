/*
 * Offerwall button whose image is hidden in Awake until the offerwall reports it is ready. init
 * links readiness to the image's visibility, and links clicks to an analytics report followed by
 * showing the offerwall.
 */
using Assets.Code.Init;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.UI;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Data;

namespace Assets.Code {
  public class OfferwallButton : MonoBehaviour {
    public UIClickForwarder button;
    public Image image;
    
    void Awake() {
      image.enabled = false;
    }

    public void init(
      GameHandledOfferwallFns gameHandled, Option<Texture2D> replacementTexture,
      LORVARELAnalytics analytics
    ) {
      // An optional texture replaces the sprite's texture before readiness is wired up.
      foreach (var texture in replacementTexture) image.replaceSpriteTexture(texture);

      gameHandled.isReady.subscribe(ready => image.enabled = ready);
      button.onClick.subscribe(_ => {
        // Clicks while the image is hidden are ignored, so the image's enabled flag also works as
        // the ready check.
        if (!image.enabled) return;
        analytics.report(new AE_UIButtonClick("Offerwall-click-fixed"));
        gameHandled.show();
      });
    }
  }
}

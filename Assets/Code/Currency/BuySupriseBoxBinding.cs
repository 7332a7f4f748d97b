/*
 * Scene references for the surprise-box purchase dialog: buy and close click forwarders, the box
 * object, a delayed-content object, glitter particles and the price text.
 */
using com.beltelor.LORVARELLib.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Currency {
  public class BuySupriseBoxBinding : MonoBehaviour {
    public UIClickForwarder buyBoxButton;
    public UIClickForwarder closeButton;
    public GameObject boxGameObject;
    public GameObject delayStuff;
    public ParticleSystem glitterParticleSystem;
    public Text boxPriceText;
  }
}

/*
 * Scene references for one coin-purchase button: its click forwarder and the texts for amount,
 * free bonus amount and price.
 */
using Assets.Code.Models;
using DG.Tweening;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Currency {
  public class BuyCoinsButton : MonoBehaviour {
    public UIClickForwarder button;
    public Text amount;
    public Text freeAmount;
    public Text price;
  }
}

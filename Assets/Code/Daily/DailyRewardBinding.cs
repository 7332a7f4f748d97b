/*
 * Holds the UI references for one day's reward tile: texts, checkmark, backgrounds, reward tier
 * objects and a coin transfer binding. The tier lists must not be empty.
 */
using System.Collections.Generic;
using Assets.Code.Currency;
using com.beltelor.LORVARELLib.validations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Daily {
  public class DailyRewardBinding : MonoBehaviour {
    public Text dayText, dayAmount;
    public GameObject checkmark, activeBackground, passiveBackground;
    public Component checkmarkBox;
    [NonEmpty] public List<GameObject> coinRewardTiers, boxesRewardTiers;
    public CoinTransferBinding coinTransferBinding;
  }
}

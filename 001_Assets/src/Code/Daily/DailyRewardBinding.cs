using System.Collections.Generic;
using Assets.Code.Currency;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Daily {
  public class DailyRewardBinding : MonoBehaviour {
    public Text dayText, dayAmount;
    public GameObject checkmark, activeBackground, passiveBackground;
    public Component checkmarkBox;
    public List<GameObject> coinRewardTiers, boxesRewardTiers;
    public CoinTransferBinding coinTransferBinding;
  }
}

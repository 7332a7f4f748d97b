/*
 * Scene references for a reward transfer display: an amount text, separate pools for coins and
 * boxes, and a subclass adding a spinning shine.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Currency {
  public class CoinTransferBinding : MonoBehaviour {
    public Text amount;
    public CoinPool coinPool;
    public CoinPool boxPool;
  }
  
  public class CoinTransferWithShineBinding : CoinTransferBinding {
    public RectTransform spinningShine;
  }
}

/*
 * Holds the coin balance twice, as a persisted saved value and a reactive view value, both clamped
 * at zero, so the displayed amount can change apart from the stored total; setting coins writes
 * both.
 */
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Models {
  public class GameCoinsModel {

    readonly PrefVal<int> saved;
    readonly IRxRef<int> viewRx;
    public IRxVal<int> rx => viewRx;
    public readonly IRxVal<bool> rewardedAdAvailable;

    public GameCoinsModel(IRxVal<bool> rewardedAdAvailable) {
      this.rewardedAdAvailable = rewardedAdAvailable;
      saved = PrefVal.player.integer("currency-total");
      // The view value starts from the saved total and afterwards changes only through viewCoins
      // or coins.
      viewRx = RxRef.a(saved.value);
    }

    //saved coins
    public int savedCoins {
      get {
        return saved.value;
      }
      set {
        saved.value = Mathf.Max(value, 0);
      }
    }
    
    //view coins
    public int viewCoins {
      get {
        return viewRx.value;
      } 
      set {
        viewRx.value = Mathf.Max(value, 0);
      }
    }
    
    //both coins ~ starting or player enforced value change
    public int coins {
      get {
        return savedCoins;
      }
      set {
        savedCoins = value;
        viewCoins = value;
      }
    }

  }
}

/*
 * Game-type data that adds a currency module and two car-winning settings, which serve as
 * inspector fallbacks for server configuration. Its purchase list extends the base one with every
 * coin pack from the currency module.
 */
using System.Collections.Generic;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Serialization;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.GameType {
  public class DataForGameTypeFKR : DataForGameType {
    const string warningForConfigValueOverride =
      "This value will only be used if the game won't be able to download configs from the server. If you set this, " +
      "make sure the same settings are set in the server configuration";
    
    [SerializeField, FormerlySerializedAs("currencyModule")] CurrencyModule _currencyModule = default;

    [SerializeField, AdvancedInspector.Help(AdvancedInspector.HelpType.Warning, warningForConfigValueOverride)]
    UnityOptionFloat _baseCarWinningChanceOpt = default;

    [SerializeField, AdvancedInspector.Help(AdvancedInspector.HelpType.Warning, warningForConfigValueOverride)]
    UnityOptionUIntArray _guaranteedCarWinningAfterOpt = default;

    public CurrencyModule currencyModule => _currencyModule;
    public UnityOptionFloat baseCarWinningChanceOpt => _baseCarWinningChanceOpt;
    public UnityOptionUIntArray guaranteedCarWinningAfterOpt => _guaranteedCarWinningAfterOpt;
    
    /// <summary>
    /// Each coin pack gets a 1-based label, so the pack at index 0 is named
    /// "DataForGameTypeAdvanced.buyCoin1". The UnvalidatedIAP objects are created while the loop
    /// runs, but the concatenated sequence itself stays lazy.
    /// </summary>
    public override IEnumerable<UnvalidatedIAP> allIAPs() {
      var iaps = base.allIAPs();
      // currencyModule must be assigned, because its buyCoins list is dereferenced directly.
      for (var i = 0; i < currencyModule.buyCoins.Count; i++) {
        var iap = currencyModule.buyCoins[i];
        iaps = iaps.Concat(
          new UnvalidatedIAP($"{nameof(DataForGameTypeAdvanced)}.buyCoin{i + 1}", iap)
        );
      }

      return iaps;
    }
  }
}

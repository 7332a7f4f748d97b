/*
 * Asset that groups the currency-related screens, buttons, coin view and daily rewards with a
 * configurable list of coin purchases. It exposes that list as an immutable copy that is built on
 * demand.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Assets.Code.Currency;
using Assets.Code.Daily;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Lottery;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Serialization;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.GameType {
  /** Coins, box, lottery, skins, dailies and all that sort of things. **/
  [CreateAssetMenu(menuName = "Game/Currency module")]
  [AdvancedInspector.AdvancedInspector(true)]
  public class CurrencyModule : ScriptableObject {
    [SerializeField, FormerlySerializedAs("buyCoins")] List<VirtualCurrencyIAP> _buyCoins = null;
    public ImmutableList<VirtualCurrencyIAP> buyCoins => _buyCoinsL.get;
    public LotteryScreen lotteryScreen;
    public BuyBoxButton lotteryButton;
    public BuyCoinsScreen buyCoinsScreen;
    public BuyBoxScreen buyBoxScreen;
    [FormerlySerializedAs("currencyManager")] public GameCoinsView gameCoinsView;
    public DailyRewards dailyRewards;

    readonly LazyVal<ImmutableList<VirtualCurrencyIAP>> _buyCoinsL;

    /// <summary>
    /// Unity fills serialized fields after the constructor runs, so copying _buyCoins here would
    /// read null; the lambda defers the read until buyCoins is first used.
    /// </summary>
    CurrencyModule() {
      _buyCoinsL = lazy(() => ImmutableList.CreateRange(_buyCoins));
    }
  }
}

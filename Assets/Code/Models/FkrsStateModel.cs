/*
 * Creates the coin, daily reward and free box models together. Ad availability goes to the coins
 * model and analytics to the daily rewards model.
 */
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.Models
{
    public class FKRsStateModel
    {
        public readonly GameCoinsModel gameCoins;
        public readonly GameFreeBoxesModel gameFreeBoxes;
        public readonly DailyRewardsModel dailyRewardsModel;

        public FKRsStateModel(IRxVal<bool> incentivizedAdAvailable, LORVARELAnalytics analytics)
        {
            gameCoins = new GameCoinsModel(incentivizedAdAvailable);
            dailyRewardsModel = new DailyRewardsModel(analytics);
            gameFreeBoxes = new GameFreeBoxesModel();

            // Each time the debug console is shown, this registers commands that add or remove
            // 2500 coins.
            com.beltelor.LORVARELLib.Components.DebugConsole.DConsole.instance.onShow += dc =>
            {
                var registrar = dc.registrarFor("FKRsStateModel");

                registrar.register("Add coins", () => gameCoins.coins += 2500);
                registrar.register("Remove Coins", () => gameCoins.coins -= 2500);
            };
        }

    }
}

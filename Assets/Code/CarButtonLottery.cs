/*
 * Lottery car button that shows a skin's car at scale 25 with its price, and switches between the
 * price text and the car name as the skin's unlock state changes.
 */
using Assets.Code.Cars;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
    public class CarButtonLottery : CarSpritesDisplay {
        [SerializeField, NotNull] private GameObject priceTextGO, carNameGO;
        [SerializeField, NotNull] private Text priceText;

        public void setModel(Models.CarsSkinModel model, int price) {
            setCar(model.prefab, 25);
            priceText.text = price.ToString();
            // Applies the current unlock state right away, and the subscription handles later
            // changes.
            showNameOrPrice(model.isUnlocked.value);
            model.isUnlocked.subscribe(showNameOrPrice);
        }

        /// <summary>
        /// True shows the car name and hides the price; false does the reverse.
        /// </summary>
        private void showNameOrPrice(bool showName) {
            priceTextGO.gameObject.SetActive(!showName);
            carNameGO.gameObject.SetActive(showName);
        }
    }
}

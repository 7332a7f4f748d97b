using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
    /// <summary>
    /// Base data unlock condition container for all cars.
    /// </summary>
    public class CarUnlockCondition : MonoBehaviour {

        /// <summary>
        /// How many stars do wee need to unlock this helmet/car.
        /// </summary>
        public int starCount;
    }
}

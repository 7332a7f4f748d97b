/*
 * Adds an inspector-set advanced stats asset and a star count needed for unlocking to the base car
 * asset, both exposed read-only.
 */
using UnityEngine;

namespace Assets.Code.Cars {
    public class AdvancedCarBinding : CarBinding {
        #region Scriptable Object variables

        [SerializeField]
        CarAdvancedStats _stats;

        #endregion

        public CarAdvancedStats stats => _stats;

        [SerializeField]
        int _unlockStars;
        public int unlockStars => _unlockStars;
    }
}

/*
 * Inspector-created asset that lists a group of car assets, exposed as the same array.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Cars {
  [CreateAssetMenu(menuName = "Cars Group"), AdvancedInspector]
  public class CarsGroup : ScriptableObject {
    #region Inspector variables

    [SerializeField, NotNull]
    CarBinding[] _cars;

    #endregion

    public CarBinding[] cars => _cars;
  }
}

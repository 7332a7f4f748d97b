/*
 * Builds in Awake a pool that clones the coin prefab under this transform; pool stays null until
 * Awake has run.
 */
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Currency {
  public class CoinPool : MonoBehaviour, IMB_Awake {
    [SerializeField, NotNull] GameObject prefab;

    public GameObjectPool<GameObject> pool { get; private set; }

    public void Awake() {
      pool = GameObjectPool.a(new GameObjectPool.Init<GameObject>(name, () => prefab.clone(parent: transform)));
    }
  }
}

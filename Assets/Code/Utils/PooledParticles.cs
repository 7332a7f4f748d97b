/*
 * Plays a particle prefab through a shared object pool. Pools are keyed by the prefab component
 * and built on its first emit. Copies survive scene loads. Each emit borrows a copy, places it at
 * the given pose and plays its first particle system. The copy returns to the pool after the
 * system's main duration.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code.Utils {
  /// <summary>A particle burst prefab: <see cref="emit"/> plays a pooled copy of it at a pose.</summary>
  public class PooledParticles : MonoBehaviour {
    /// <summary>
    /// Static, so one pool per prefab serves every caller for the whole run.
    /// </summary>
    static readonly Dictionary<PooledParticles, GameObjectPool<PooledParticles>> pools =
      new Dictionary<PooledParticles, GameObjectPool<PooledParticles>>();

    public void emit(Vector3 position, Quaternion rotation) {
      var pool = pools.getOrUpdate(this, () => GameObjectPool.a(new GameObjectPool.Init<PooledParticles>(name, () => {
        var copy = Instantiate(this);
        DontDestroyOnLoad(copy);
        return copy;
      })));
      var borrowed = pool.BorrowDisposable();
      borrowed.value.transform.position = position;
      borrowed.value.transform.rotation = rotation;
      var particles = borrowed.value.GetComponentInChildren<ParticleSystem>();
      particles.Play();
      // The delay uses main.duration only, so effects whose particles outlive it are returned
      // while still visible.
      ASync.WithDelay(particles.main.duration, () => borrowed.Dispose());
    }
  }
}

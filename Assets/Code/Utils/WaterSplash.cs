/*
 * Pools particle prefabs and plays splash and smoke bursts. init builds the simple splash and
 * smoke pools, initWorld pairs each configured splash with a pool, and splash picks a pool by the
 * collider's tag. Each burst borrows an object, emits at the given position and hands the object
 * back after five seconds. init must run before smoke or an untagged splash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using Smooth.Dispose;
using UnityEngine;

namespace Assets.Code.Utils {
  public static class WaterSplash {
    static GameObjectPool<GameObject> simpleSplashPool, smokePool;
    static Tpl<WorldBindingLevelPart.SplashParticleData, GameObjectPool<GameObject>>[] tagSplashPools 
      = new Tpl<WorldBindingLevelPart.SplashParticleData, GameObjectPool<GameObject>>[0];
    static readonly Dictionary<GameObject, GameObjectPool<GameObject>> poolCache = 
      new Dictionary<GameObject, GameObjectPool<GameObject>>();

    public static void init(GameObject prefabSplash, GameObject prefabSmoke) {
      simpleSplashPool = createPool(prefabSplash, "Simple splash pool");
      smokePool = createPool(prefabSmoke, "Smoke pool");
    }

    /// <summary>
    /// Should be called only on initial world load!
    /// </summary>
    public static void initWorld(List<WorldBindingLevelPart.SplashParticleData> splashParticles) {
      tagSplashPools = splashParticles.Select(spd => {
        // Pools are cached by prefab, so repeated world loads, or entries sharing a particle,
        // reuse one pool instead of creating another.
        var pool = poolCache.getOrUpdate(spd.particle, () => createPool(spd.particle, "Splash pool"));
        return F.t(spd, pool);
      }).ToArray();
    }

    private static GameObjectPool<GameObject> createPool(GameObject prefab, string poolName) =>
      GameObjectPool.a(new GameObjectPool.Init<GameObject>(poolName, () => {
        var go = UnityEngine.Object.Instantiate(prefab);
        // Pooled objects are kept across scene loads, as the static pools outlive scenes.
        UnityEngine.Object.DontDestroyOnLoad(go);
        return go;
      }));

    public static void smoke(Vector3 position) {
      emitParticles(smokePool, position, 5);
    }

    public static void splash([NotNull] Collider2D collider, Vector3 position, float strength) {
      var emitCountMult = 10f;
      var pool = simpleSplashPool;
      // The loop does not stop at a match, so when several entries fit the tag, the last one wins.
      for (var i = 0; i < tagSplashPools.Length; i++) {
        if (collider.CompareTag(tagSplashPools[i]._1.tag)) {
          pool = tagSplashPools[i]._2;
          emitCountMult = tagSplashPools[i]._1.emitCountMultiplier;
        }
      }

      var count = Mathf.RoundToInt(strength * emitCountMult);
      // Small bursts are skipped: strength 0.3 with the default multiplier 10 rounds to 3, so
      // nothing is emitted.
      if (count < 5) return;
      emitParticles(pool, position, count);
    }

    private static void emitParticles(GameObjectPool<GameObject> pool, Vector3 position, int count) {
      var go = pool.BorrowDisposable();
      go.value.transform.position = position;
      var ps = go.value.GetComponentInChildren<ParticleSystem>();
      ps.Emit(count);
      ASync.WithDelay(/* longest life-time */ 5f, () => go.Dispose());
    }
  }
}

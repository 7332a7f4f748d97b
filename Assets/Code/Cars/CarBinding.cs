/*
 * Describes one car as a scriptable asset: its permanent in-app purchase data and its world car
 * types. It locates the car's sprite prefab by the purchase's unique id. The same id gives an
 * editor path under the generated resources folder and a runtime Resources path, and the sync and
 * async loaders use the runtime one. Editor validation fills an empty types array with one slot.
 */
using System;
using System.Collections.Immutable;
using AdvancedInspector;
using Assets.Code.Models;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.ResourceReference;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Cars {
  public class CarBinding : ScriptableObject, IMB_OnValidate {
    const string GROUP_IAPS = "In-App Purchases";

    public static readonly PathStr generatedCarSubDir =
      BuildPaths.GENERATED_RESOURCES_DIR / resourcesSubDir;

    #region Inspector variables

    [SerializeField, Group(GROUP_IAPS), FormerlySerializedAs("iapData")]
    PermanentIAP _iapData;

    [SerializeField, FormerlySerializedAs("types")]
    WorldCarType[] _types;

    #endregion

    readonly LazyVal<ImmutableArray<WorldCarType>> _typesLazy;
    public ImmutableArray<WorldCarType> types => _typesLazy.get;
    public PermanentIAP iapData => _iapData;

    public CarBinding() {
      // The immutable array is built on the first read of types, not here, because the constructor
      // runs before Unity has deserialized _types.
      _typesLazy = F.lazy(() => _types.createByMove());
    }

    #region Resource management functions

    const string resourcesSubDir = "CarSprites";

    string prefabName => $"{iapData.uniqueId}.prefab";

    public PathStr carSpritesEditorResourcePath => generatedCarSubDir / prefabName;

    /// <summary>
    /// The runtime path drops the generated folder and the .prefab extension, as Resources loading
    /// expects; for example, id x gives CarSprites/x.
    /// </summary>
    public PathStr carSpritesRuntimeResourcePath =>
      PathStr.a(resourcesSubDir) / iapData.uniqueId;

    /// <summary>
    /// Throws when the load returns a left (failed) result.
    /// </summary>
    public CarSprites loadCarSprites() =>
      ResourceReference.load<CarSprites>(carSpritesRuntimeResourcePath).rightOrThrow;

    public Tpl<ResourceRequest, Future<CarSprites>> loadCarSpritesAsync() {
      var result = ResourceReference.loadAsync<CarSprites>(carSpritesRuntimeResourcePath);
      // A failed load is logged and mapped to a future that never completes, so code waiting on it
      // is not told about the failure.
      return F.t(result._1, result._2.flatMap(either => {
        if (either.isRight) return Future<CarSprites>.successful(either.rightOrThrow);
        else {
          Log.error(either.leftOrThrow);
          return Future<CarSprites>.unfulfilled;
        }
      }));
    }
    #endregion

    #region Validators  

    public void OnValidate() {
      try {
        iapData.onValidate();
        // Ensures at least one type slot; the new slot holds the element type's default value.
        if ((_types?.Length ?? 0) == 0) {
          _types = new WorldCarType[1];
        }
      } catch (Exception e) {
        // Logs with the asset name and the asset as context, then rethrows so the failure still
        // surfaces.
        Log.error($"For object '{name}'", e, this);
        throw;
      }
    }
    #endregion
  }
}

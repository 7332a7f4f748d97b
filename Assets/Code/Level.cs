using System;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
#if UNITY_EDITOR
using AdvancedInspector;
#endif

namespace Assets.Code {
  #if UNITY_EDITOR
  [AdvancedInspector]
  #endif
  public class Level : MonoBehaviour, IMB_OnDestroy, IMB_OnDrawGizmosSelected {
    [NotNull, SerializeField, FormerlySerializedAs("worldBindingLp")] 
    private WorldBindingLevelPart _worldBindingLp;

    [FormerlySerializedAs("bottomLineZ")] public float bottomLineY;
    public bool useFinishDelay;
    
    #if UNITY_EDITOR
    [Inspect("useFinishDelayProp")]
    #endif
    public float finishDelaySeconds = 0.5f;
    public bool playLevelFinishSound = true;

    
    [Serializable] public class UnityOptionCameraTracker : UnityOption<CameraTrackerBoundaries> {}
    [Serializable] public struct CameraTrackerBoundaries {
      public float yMin, yMax, yOffset, xOffset;
    }
    public UnityOptionCameraTracker cameraTracker;

    #if UNITY_EDITOR
    bool useFinishDelayProp => useFinishDelay;
    #endif

    public WorldBindingLevelPart worldBindingLp => _worldBindingLp;

    #region Singleton
    private static Level _instance;
    public static Level instance {
      get {
        if (!_instance) {
          _instance = FindObjectOfType<Level>();
          if (Log.isDebug) Log.rdebug($"Level instance is null or dead, tried to resolve, result={_instance}");
        }
        if (!_instance && Log.isError) Log.error("Can't find level instance!");
        return _instance;
      }
    }

    public void OnDestroy() {
      if (_instance == this) _instance = null;
    }
    #endregion
    
    public static event Act<Level> onLevelStart;

    internal void Start() {
      var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
      var terrains = scene.findObjectsOfTypeAll<Ferr2DT_PathTerrain>();
      foreach (Ferr2DT_PathTerrain t in terrains) {
        if (t.gameObject.layer == SRLayers.Default) t.gameObject.layer = SRLayers.Terrain;
        if (!t.createCollider) continue;

        var eulerAngles = t.transform.localRotation.eulerAngles;
        if (eulerAngles.x != 0 || eulerAngles.y != 0) {
          if (Log.isInfo) Log.info($"Bad terrain rotation: {t.name}, x={eulerAngles.x} y={eulerAngles.y}");
          t.transform.localRotation = Quaternion.Euler(new Vector3 {z = eulerAngles.z});
        }
      }

      onLevelStart?.Invoke(this);
    }

    #region Editor
    /// <summary>
    /// Only used for editor drawing.
    /// </summary>
    public void OnDrawGizmosSelected() {
      foreach (var bound in cameraTracker.value) {
        var yMin = bound.yMin + bound.yOffset;
        var yMax = bound.yMax - bound.yOffset;
        Debug.DrawLine(new Vector3(-5000, bound.yMin, 0), new Vector3(5000, bound.yMin, 0), Color.green);
        Debug.DrawLine(new Vector3(-5000, bound.yMax, 0), new Vector3(5000, bound.yMax, 0), Color.green);
        Debug.DrawLine(new Vector3(-5000, yMin, 0), new Vector3(5000, yMin, 0), Color.blue);
        Debug.DrawLine(new Vector3(-5000, yMax, 0), new Vector3(5000, yMax, 0), Color.blue);
      }
    }
    #endregion
  }
}

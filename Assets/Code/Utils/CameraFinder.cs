/*
 * Caches Camera.main and looks it up again while the cache is null or destroyed; mainCameraPos
 * falls back to the origin when there is no main camera.
 */
using UnityEngine;

namespace Assets.Code.Utils {
  public static class CameraFinder {
    static Camera camera;

    public static Camera mainCamera {
      get {
        if (camera == null) {
          if (Camera.main != null) {
            camera = Camera.main;
          }
        }
        return camera;
      }
    }

    public static Vector3 mainCameraPos {
      get {
        if (mainCamera) {
          return mainCamera.transform.position;
        }
        return Vector3.zero;
      }
    }
  }
}

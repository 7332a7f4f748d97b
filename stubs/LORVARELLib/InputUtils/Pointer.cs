// Stand-in for com.beltelor.LORVARELLib.InputUtils.Pointer: whether the mouse button or a finger is down.
using UnityEngine;

namespace com.beltelor.LORVARELLib.InputUtils {
  public static class Pointer {
    public static bool isDown => Input.GetMouseButton(0);
  }
}

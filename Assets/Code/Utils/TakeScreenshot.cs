/*
 * Pressing S saves a PNG screenshot named with the current local time.
 */
using System;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.Code.Utils {
  public class TakeScreenshot : MonoBehaviour, IMB_Update {
    public void Update() {
      if (Input.GetKeyDown(KeyCode.S)) ScreenCapture.CaptureScreenshot($"screenshot-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.png");
    }
  }
}

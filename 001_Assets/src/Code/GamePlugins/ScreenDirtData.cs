using System;

namespace Assets.Code.GamePlugins {
  [Serializable]
  public class ScreenDirtData { }
}

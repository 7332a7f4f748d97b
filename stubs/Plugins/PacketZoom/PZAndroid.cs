// Stand-in for the PacketZoom Android SDK binding: there is no Android here, so it does nothing.
namespace com.beltelor.ObroVia.utilities.packetzoom {
  public static class PZAndroid {
    public static void EnableDebugLogs() { }
    public static void Init(string appId, string apiKey) { }
  }
}

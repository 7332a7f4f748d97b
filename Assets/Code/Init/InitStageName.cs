/*
 * Names the init stages and wraps the platform check for texture format support.
 */
namespace Assets.Code.Init {
  public enum InitStageName {
    StartFetchConfigs, MiscInit, WaitingForConfigs, ParsingGameConfig,
    MainInitAds, MainInitScreens, MainInitPurchases, MainInitRest, GC
  }

  public static class AE_TextureSupport {
    public static bool supported(UnityEngine.TextureFormat format) => UnityEngine.SystemInfo.SupportsTextureFormat(format);
  }
}

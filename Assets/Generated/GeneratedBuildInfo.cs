using Assets.Code;
using com.beltelor.LORVARELLib.Functional;

/// <summary>The build's identity, as the build generator writes it.</summary>
public static class GeneratedBuildInfo {
  public const string
    bundleIdentifier = "com.beltelor.kidsracing", productName = "Kids Racing", productShortName = "kidsracing",
    androidPublicKey = "";
  public static readonly Option<string>
    customCrunchyUrl = Option<string>.None,
    moreGamesUrl = F.some("http://127.0.0.1:8731/more-games");
}

public static class FKRsGeneratedBuildInfo {
#if withSpeedAds
  public const GameFlavor flavor = GameFlavor.withSpeedAds;
#else
  public const GameFlavor flavor = GameFlavor.withFKRs;
#endif
}

public static class SweetPricingGenerated {
  public static readonly Option<string> appKey = F.some("kidsracing");
  public const string storeId = "google-play";
}

/// <summary>The CI pipeline's variables (names and values) the build was made with.</summary>
public static class CI {
  public const string
    BUILD_REF = "CI_BUILD_REF", BUILD_REF_V = "local",
    BUILD_REF_NAME = "CI_BUILD_REF_NAME", BUILD_REF_NAME_V = "local",
    BUILD_ID = "CI_BUILD_ID", BUILD_ID_V = "local",
    PIPELINE_ID = "CI_PIPELINE_ID", PIPELINE_ID_V = "local",
    BUILD_NAME = "CI_BUILD_NAME", BUILD_NAME_V = "local",
    BUILD_DATE = "CI_BUILD_DATE", BUILD_DATE_V = "local";
}

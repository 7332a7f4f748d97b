/// <summary>The build's player settings, as the build generator writes them.</summary>
public static class GeneratedBuildInfo {
  public const string productName = "Kids Racing";
}

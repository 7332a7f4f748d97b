/// <summary>The framework parts this build includes, as the build generator writes them.</summary>
public static class Parts {
  /// <summary>
  /// These are constants, so code guarded by them is settled at compile time.
  /// </summary>
  public const bool obrovia_ads = true, obrovia_config = true, openiab = false;
}

/// <summary>The scripting define symbols of this build, as the build generator writes them.</summary>
public static class Defines {
  /// <summary>
  /// These are compile-time constants, so branches on them are fixed for the whole build.
  /// </summary>
  public const bool ALL_CONTENT_UNLOCKED = false, ALL_WORLDS_UNLOCKED = false, UNITY_AMAZON_REGULAR = false;
}

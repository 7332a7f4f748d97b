namespace Assets.Code {
  /// <summary>
  /// Both flags are false only on the regular Amazon build; every other build offers these
  /// purchases.
  /// </summary>
  public static class IAPOptions {
    // Amazon's real store test requires all purchases to be uncompleted so it can be verified that all purchases can be
    // fulfilled later. However, for some reason we can't uncompleted purchases for unlock car or unlock world, because
    // it is disabled for some reason (probably because it has to match all subscription rules).
    public static bool useUnlockCar => !Defines.UNITY_AMAZON_REGULAR;
    public static bool useUnlockWorld => !Defines.UNITY_AMAZON_REGULAR;
  }
}

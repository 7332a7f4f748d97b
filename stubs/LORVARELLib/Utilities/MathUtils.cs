// Stand-in for com.beltelor.LORVARELLib.Utilities: math helpers.
namespace com.beltelor.LORVARELLib.Utilities {
  public static class MathUtils {
    public static float remap(float value, float from1, float to1, float from2, float to2) =>
      (value - from1) / (to1 - from1) * (to2 - from2) + from2;
  }
}

// Stand-in for com.beltelor.LORVARELLib.Utilities.ArrayUtils: array helpers.
namespace com.beltelor.LORVARELLib.Utilities {
  public static class ArrayUtils {
    public static A[] ensureNotNull<A>(A[] array) => array ?? new A[0];
  }
}

/*
 * Names the project folder where generated resources are written.
 */
using com.beltelor.LORVARELLib.Filesystem;

namespace com.beltelor.ObroVia {
  public static class BuildPaths {
    public static readonly PathStr GENERATED_RESOURCES_DIR = PathStr.a("Assets/Generated/Resources");
  }
}

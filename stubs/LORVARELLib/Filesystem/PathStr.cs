// Stand-in for com.beltelor.LORVARELLib.Filesystem.PathStr: a path joined with '/'.
namespace com.beltelor.LORVARELLib.Filesystem {
  public struct PathStr {
    public readonly string path;
    PathStr(string path) { this.path = path; }

    public static PathStr a(string path) => new PathStr(path);
    public static PathStr operator /(PathStr dir, string name) => new PathStr(dir.path + "/" + name);
    public override string ToString() => path;
  }
}

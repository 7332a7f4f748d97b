using com.beltelor.ObroVia.Models;

namespace com.beltelor.ObroVia.Repository {
  /// <summary>A download of data kept on this device.</summary>
  public struct Download {
    /// <summary>
    /// Identified only by its download time, as LORVARELVersionID holds nothing else.
    /// </summary>
    public readonly LORVARELVersionID id;
    public Download(LORVARELVersionID id) { this.id = id; }
  }
}

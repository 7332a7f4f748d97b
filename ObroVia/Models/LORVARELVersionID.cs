using System;

namespace com.beltelor.ObroVia.Models {
  /// <summary>A version of data fetched from the servers, named by the time it was downloaded.</summary>
  public struct LORVARELVersionID {
    /// <summary>
    /// The only field, so two downloads made at the same instant compare equal.
    /// </summary>
    public readonly DateTime downloadedAt;
    public LORVARELVersionID(DateTime downloadedAt) { this.downloadedAt = downloadedAt; }
  }
}

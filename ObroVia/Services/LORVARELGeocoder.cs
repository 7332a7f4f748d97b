using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Data;
using UnityEngine;

namespace com.beltelor.ObroVia.Services {
  /// <summary>Finds the device's country: the geocoding server answers its country code, or none when it fails.</summary>
  public class LORVARELGeocoder {
    public static readonly LORVARELGeocoder instance = new LORVARELGeocoder();
    LORVARELGeocoder() { }

    /// <summary>
    /// Text is trimmed. A failed request or blank reply gives None rather than a failed future.
    /// Once started, it cannot be cancelled.
    /// </summary>
    public Future<Option<GeocodeResult>> geocode() =>
      ASync.wwwFuture(new WWW(LORVARELSettings.geocoderUrl)).asNonCancellable().map(e =>
        e.rightValue.flatMap(www => www.text.Trim().nonEmptyOpt()).map(code => new GeocodeResult(code))
      );
  }
}

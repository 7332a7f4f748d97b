using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Data;

namespace com.beltelor.ObroVia.Services {
  /// <summary>Finds the device's country. The geocoding service is not rebuilt: it answers at once that none is known.</summary>
  public class LORVARELGeocoder {
    public static readonly LORVARELGeocoder instance = new LORVARELGeocoder();
    LORVARELGeocoder() { }

    public Future<Option<GeocodeResult>> geocode() => Future.successful(F.none<GeocodeResult>());
  }
}

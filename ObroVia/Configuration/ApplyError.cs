namespace com.beltelor.ObroVia.Configuration {
  /// <summary>Why a fetched config could not be applied.</summary>
  public abstract class ApplyError { }
}

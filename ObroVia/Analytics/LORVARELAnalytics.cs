/*
 * Declares the analytics contract: a single report method takes any event, and marker interfaces
 * say which back ends an event can go to. The crunchy payload is a name with key-value pairs, and
 * a Flurry event adds named string parameters. Also holds a Google Analytics custom dimension.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.ObroVia.Analytics {
  public interface LORVARELAnalytics {
    void report(IAnalyticsEvent evt);
  }

  public interface IAnalyticsEvent { }

  public interface INamedAnalyticsEvent : IAnalyticsEvent {
    string eventName { get; }
  }

  public interface ICrunchyEvent : IAnalyticsEvent {
    CrunchyData crunchy { get; }
  }

  public interface IFlurryEvent : INamedAnalyticsEvent {
    IDictionary<string, string> flurryParams();
  }

  public static class FlurryEvent {
    public static IDictionary<string, string> createEmptyParams() => new Dictionary<string, string>();
  }

  /// <summary>An event as the crunchy server takes it: a name and its key-value data.</summary>
  public struct CrunchyData {
    public readonly string name;
    public readonly ImmutableArray<KeyValuePair<string, string>> data;

    public CrunchyData(string name, ImmutableArray<KeyValuePair<string, string>> data) {
      this.name = name;
      this.data = data;
    }

    /// <summary>
    /// Copies the dictionary into an immutable array of its pairs, in whatever order the dictionary
    /// enumerates them.
    /// </summary>
    public CrunchyData(string name, IDictionary<string, string> data) : this(name, data.ToImmutableArray()) { }

    public override string ToString() =>
      $"{nameof(CrunchyData)}[{name}: {data.Select(kv => $"{kv.Key}={kv.Value}").mkString(", ")}]";
  }

  public struct GADimension : IDimension {
    public int index { get; }
    public readonly string value;

    public GADimension(int index, string value) {
      this.index = index;
      this.value = value;
    }

    /// <summary>
    /// Index 3 with value "x" prints as cd3=x.
    /// </summary>
    public override string ToString() => $"cd{index}={value}";
  }
}

// Stand-in for com.beltelor.GoogleAnalytics: the Google Analytics hit types events convert to.
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.GoogleAnalytics {
  public interface IDimension {
    /// <summary>The custom dimension's index (cd1, cd2, ...).</summary>
    int index { get; }
  }

  public struct GAEvent {
    public readonly string category, action, label;

    public GAEvent(string category, string action = null, string label = null) {
      this.category = category;
      this.action = action;
      this.label = label;
    }

    public override string ToString() => $"{nameof(GAEvent)}[{category}, {action}, {label}]";
  }

  public struct GATiming {
    public readonly string category, name, subCategory;
    public readonly long timeMs;

    public GATiming(string category, string name, long timeMs, string subCategory = null) {
      this.category = category;
      this.name = name;
      this.timeMs = timeMs;
      this.subCategory = subCategory;
    }

    public override string ToString() => $"{nameof(GATiming)}[{category}, {name}, {timeMs}ms, {subCategory}]";
  }

  public struct GAAppView {
    public readonly string screenName;
    public GAAppView(string screenName) { this.screenName = screenName; }
    public override string ToString() => $"{nameof(GAAppView)}[{screenName}]";
  }

  /// <summary>An install referrer, split into its campaign fields.</summary>
  public struct GAReferrer {
    public readonly string raw;
    public readonly Option<string>
      documentReferrer, campaignName, campaignSource, campaignMedium, campaignKeyword, campaignContent, campaignId;

    public GAReferrer(
      string raw, Option<string> documentReferrer, Option<string> campaignName, Option<string> campaignSource,
      Option<string> campaignMedium, Option<string> campaignKeyword, Option<string> campaignContent, Option<string> campaignId
    ) {
      this.raw = raw;
      this.documentReferrer = documentReferrer;
      this.campaignName = campaignName;
      this.campaignSource = campaignSource;
      this.campaignMedium = campaignMedium;
      this.campaignKeyword = campaignKeyword;
      this.campaignContent = campaignContent;
      this.campaignId = campaignId;
    }

    public override string ToString() => $"{nameof(GAReferrer)}[{raw}]";
  }

  public interface IConvertableToGA { }
  public interface IConvertableToGAEvent : IConvertableToGA { GAEvent toGA(); }
  public interface IConvertableToGAEvents : IConvertableToGA { IEnumerable<GAEvent> toGA(); }
  public interface IConvertableToGAAppView : IConvertableToGA { GAAppView toGA(); }
  public interface IConvertableToGATimings : IConvertableToGA { IEnumerable<GATiming> toGA(); }
}

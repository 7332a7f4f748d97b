/*
 * Describes analytics events about app sessions, remote config loading, subsystems and install
 * referrers, plus LastSessionData, which holds the last bootup and last activity times. Each event
 * class keeps its constructor arguments in readonly fields and builds its payload only when its
 * crunchy property is read. The payload is a CrunchyData: an event name plus string key/value
 * pairs. Optional fields go through addOptAnd, while required ones are added directly.
 * LastSessionData has a serializer, so it can be stored and read back, then passed as an Option
 * into AE_Bootup.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;

namespace com.beltelor.ObroVia.Analytics {
  /// <summary>
  /// Immutable pair of timestamps; two values are equal only when both lastBootup and lastActivity
  /// are equal.
  /// </summary>
  public struct LastSessionData : IEquatable<LastSessionData> {
    public readonly DateTime lastBootup;
    public readonly DateTime lastActivity;

    /// <summary>
    /// DateTime.Now is read once, so both fields hold exactly the same local time.
    /// </summary>
    public static LastSessionData now {
      get { var now = DateTime.Now; return new LastSessionData(lastBootup: now, lastActivity: now); }
    }

    /// <summary>
    /// Produces text such as "LastSessionData[lastBootup: &lt;time&gt;, lastActivity:
    /// &lt;time&gt;]", with each time in DateTime's default format.
    /// </summary>
    public override string ToString() {
      return string.Format(
        "{0}[" +
        "{1}: {2}, " +
        "{3}: {4}" +
        "]",
        "LastSessionData",
        "lastBootup", lastBootup,
        "lastActivity", lastActivity
      );
    }

    public bool Equals(LastSessionData other) {
      return lastBootup.Equals(other.lastBootup) && lastActivity.Equals(other.lastActivity);
    }
    
    /// <summary>
    /// Returns false for null or any other type; a boxed LastSessionData is unboxed and compared
    /// field by field.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is LastSessionData && Equals((LastSessionData) obj);
    }
    
    /// <summary>
    /// lastBootup's hash is multiplied by 397 before the XOR, so swapping the two times usually
    /// gives a different hash; unchecked lets the multiplication wrap instead of throwing on
    /// overflow.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        return lastBootup.GetHashCode()*397 ^ lastActivity.GetHashCode();
      }
    }
    
    public static bool operator ==(LastSessionData left, LastSessionData right) {
      return left.Equals(right);
    }
    
    public static bool operator !=(LastSessionData left, LastSessionData right) {
      return !left.Equals(right);
    }

    public LastSessionData(DateTime lastBootup, DateTime lastActivity) {
      this.lastBootup = lastBootup;
      this.lastActivity = lastActivity;
    }

    /// <summary>
    /// Copy helpers: each returns a new value with one field replaced and leaves the original
    /// unchanged.
    /// </summary>
    public LastSessionData withLastBootup(DateTime lastBootup) => new LastSessionData(lastBootup, lastActivity);
    public LastSessionData withLastActivity(DateTime lastActivity) => new LastSessionData(lastBootup, lastActivity);

    /// <summary>
    /// Writes the two DateTimes as a pair, lastBootup first and then lastActivity, and reads them
    /// back in that order; data already stored depends on this order. The read mapping always
    /// yields Some, so only the inner dateTime readers can reject input.
    /// </summary>
    public static ISerializedRW<LastSessionData> serializedRW = SerializedRW
      .and(SerializedRW.dateTime, SerializedRW.dateTime)
      .map(
        t => F.some(new LastSessionData(t._1, t._2)),
        lsd => F.t(lsd.lastBootup, lsd.lastActivity)
      );
  }

  /// <summary>
  /// Bootup event; age, gender and previous-session times are each optional.
  /// </summary>
  public class AE_Bootup : ICrunchyEvent, IAnalyticsEvent {
    private readonly Option<LastSessionData> lastSessionData;
    private readonly Option<Age> playerAge;
    private readonly Option<Gender> gender;

    public AE_Bootup(Option<LastSessionData> lastSessionData, Option<Age> playerAge, Option<Gender> gender) {
      this.lastSessionData = lastSessionData;
      this.playerAge = playerAge;
      this.gender = gender;
    }

    /// <summary>
    /// The seconds are computed when crunchy is read, not when the event is constructed. Both
    /// last_activity and last_bootup come from the same LastSessionData, so they are either both
    /// present or both absent.
    /// </summary>
    public CrunchyData crunchy { get {
      return new CrunchyData(
        "bootup",
        new Dictionary<string, string>()
          .addOptAnd("age", playerAge.map(Str.s))
          .addOptAnd("gender", gender.map(_ => _.s(Gender_.str)))
          .addOptAnd("last_activity", lastSessionData.map(d => d.lastActivity.secondsFromNow().s()))
          .addOptAnd("last_bootup", lastSessionData.map(d => d.lastBootup.secondsFromNow().s()))
      );
    }}
  }

  /// <summary>
  /// Retention event; the first bootup time is required and the last bootup time is optional.
  /// </summary>
  public class AE_Retention : ICrunchyEvent, IAnalyticsEvent {
    private readonly DateTime firstBootupTime;
    private readonly Option<DateTime> lastBootupTime;

    public AE_Retention(DateTime firstBootupTime, Option<DateTime> lastBootupTime) {
      this.firstBootupTime = firstBootupTime;
      this.lastBootupTime = lastBootupTime;
    }

    public CrunchyData crunchy {
      get {
        return new CrunchyData(
          "retention",
          new Dictionary<string, string>()
            .addAnd("first_bootup", firstBootupTime.secondsFromNow().s())
            .addOptAnd("last_bootup", lastBootupTime.map(d => d.secondsFromNow().s()))
        );
      }
    }
  }

  public class AE_Loader_Config : ICrunchyEvent, IAnalyticsEvent {
    public enum Kind : byte {
      FetchStart, FetchFailed,
      InitFromNet, InitFromCache, InitFromDefaults, InitFail
    }

    /// <summary>
    /// The reported strings do not always match the enum names; for example, InitFromNet is sent as
    /// "InitNet". Renaming an enum member leaves the reported value unchanged, but editing a string
    /// changes what analytics receives. Values with no case fall through to F.matchErr.
    /// </summary>
    public static class Kind_ {
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
        switch (k) {
          case Kind.FetchStart: return "FetchStart";
          case Kind.FetchFailed: return "FetchFailed";
          case Kind.InitFromNet: return "InitNet";
          case Kind.InitFromCache: return "InitCache";
          case Kind.InitFromDefaults: return "InitDefault";
          case Kind.InitFail: return "InitFail";
          default: return F.matchErr<string>("Kind", k.ToString());
        }
      });
    }

    public readonly Kind kind;
    public readonly string name;

    public AE_Loader_Config(Kind kind, string name) {
      this.kind = kind;
      this.name = name;
    }

    public CrunchyData crunchy { get {
      // Both keys are always present, and name is sent exactly as given.
      return new CrunchyData(
        "config",
        new Dictionary<string, string> {
          { "kind", kind.s(Kind_.str) },
          { "name", name },
        }
      );
    } }
  }

  /// <summary>
  /// Reports the outcome of a named subsystem as one of four Kind values.
  /// </summary>
  public class AE_Subsystem : ICrunchyEvent, IAnalyticsEvent {
    public enum Kind : byte { Success, NoSource, Error, MapperNone }

    public static class Kind_ {
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
        switch (k) {
          case Kind.Success: return "Success";
          case Kind.NoSource: return "NoSource";
          case Kind.Error: return "Error";
          case Kind.MapperNone: return "MapperNone";
          default: return F.matchErr<string>("Kind", k.ToString());
        }
      });
    }

    public readonly string name;
    public readonly Kind kind;

    public AE_Subsystem(string name, Kind kind) {
      this.name = name;
      this.kind = kind;
    }

    public CrunchyData crunchy { get {
      // The pairs go in an ImmutableArray rather than a Dictionary, so kind always comes before
      // name.
      return new CrunchyData(
        "subsystem",
        ImmutableArray.Create(
          F.kv("kind", kind.s(Kind_.str)),
          F.kv("name", name)
        )
      );
    } }
  }

  public class AE_Referrer : ICrunchyEvent, IAnalyticsEvent {
    public readonly GAReferrer referrer;
    public readonly bool firstReport;

    public AE_Referrer(GAReferrer referrer, bool firstReport) {
      this.referrer = referrer;
      this.firstReport = firstReport;
    }

    public CrunchyData crunchy {
      get {
        // raw and first-report are always sent; each document or campaign field is added through
        // addOptAnd from the corresponding referrer Option.
        return new CrunchyData(
          "referrer",
          new Dictionary<string, string> {
            { "raw", referrer.raw },
            { "first-report", firstReport.s() },
          }
          .addOptAnd("document-ref", referrer.documentReferrer)
          .addOptAnd("campaign-name", referrer.campaignName)
          .addOptAnd("campaign-source", referrer.campaignSource)
          .addOptAnd("campaign-medium", referrer.campaignMedium)
          .addOptAnd("campaign-keyword", referrer.campaignKeyword)
          .addOptAnd("campaign-content", referrer.campaignContent)
          .addOptAnd("campaign-id", referrer.campaignId)
        );
      }
    }
  }
}

/*
 * Describes cross-promotion events: opening the promo listing, and opening a promoted game or
 * clicking its install button. Each event becomes a CrunchyData with two fixed-order pairs, and
 * its Kind is mapped to a string through a nested Kind_ table.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_XPromo_ListingOpened : ICrunchyEvent, IAnalyticsEvent {
    public readonly string openedFromScreenName;
    public readonly Kind kind;

    /// <summary>
    /// kind defaults to Normal when callers omit it.
    /// </summary>
    public AE_XPromo_ListingOpened(string openedFromScreenName, Kind kind = Kind.Normal) {
      this.openedFromScreenName = openedFromScreenName;
      this.kind = kind;
    }

    public CrunchyData crunchy {
      get {
        return new CrunchyData(
          "xpromo-listing",
          ImmutableArray.Create(
            F.kv("from", openedFromScreenName),
            F.kv("kind", kind.s(Kind_.str))
          )
        );
      }
    }

    public enum Kind : byte {
      Normal, Link
    }

    public static class Kind_ {
      /// <summary>
      /// Unlisted Kind values fall through to F.matchErr.
      /// </summary>
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
        switch (k) {
          case Kind.Normal:
            return "Normal";
          case Kind.Link:
            return "Link";
          default:
            return F.matchErr<string>("Kind", k.ToString());
        }
      });
    }
  }

  public class AE_XPromo_Game : ICrunchyEvent, IAnalyticsEvent {
    public readonly Kind kind;
    public readonly string gamePackageName;

    public AE_XPromo_Game(Kind kind, string gamePackageName) {
      this.kind = kind;
      this.gamePackageName = gamePackageName;
    }

    public CrunchyData crunchy {
      get {
        return new CrunchyData(
          "xpromo-game",
          ImmutableArray.Create(
            F.kv("kind", kind.s(Kind_.str)),
            F.kv("game", gamePackageName)
          )
        );
      }
    }

    public enum Kind : byte {
      Opened,
      ClickedInstall
    }

    public static class Kind_ {
      /// <summary>
      /// ClickedInstall is reported as "InstallBtn", not as its enum name.
      /// </summary>
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
        switch (k) {
          case Kind.Opened:
            return "Opened";
          case Kind.ClickedInstall:
            return "InstallBtn";
          default:
            return F.matchErr<string>("Kind", k.ToString());
        }
      });
    }
  }
}

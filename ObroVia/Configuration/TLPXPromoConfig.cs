/*
 * Reads the cross-promotion config and adds per-player state. The parser builds the app list,
 * dropping this game's own entry. The stateful config keeps player prefs for when the config and
 * each app were first seen, works out which apps to mark as new, and starts loading each icon.
 * Clearing an app's new flag stores it as opened, so it stays unmarked later.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.Models;
using com.beltelor.ObroVia.Repository;
using UnityEngine;

namespace com.beltelor.ObroVia.Configuration {
  /// <summary>The cross-promotion config: the maker's other games, this one left out.</summary>
  public class TLPXPromoConfig {
    public readonly TLPXPromoSharedConfig shared;
    public readonly ImmutableArray<XPromoGridButtonSettings> apps;

    public TLPXPromoConfig(TLPXPromoSharedConfig shared, ImmutableArray<XPromoGridButtonSettings> apps) {
      this.shared = shared;
      this.apps = apps;
    }

    public override string ToString() => $"{nameof(TLPXPromoConfig)}[{shared.baseUrl}, {apps.mkStringEnum()}]";

    /// <summary>
    /// Drops the app whose bundle id matches this game's; a None self id keeps every app.
    /// </summary>
    public static Config.Parser<TLPXPromoConfig> parser(Url baseUrl, Option<string> selfBundleIdentifier) =>
      Config.configParser.flatMapTry((path, cfg) => new TLPXPromoConfig(
        new TLPXPromoSharedConfig(baseUrl),
        cfg.getList("apps", XPromoGridButtonSettings.parser(baseUrl))
          .Where(app => !selfBundleIdentifier.exists(app.bundleIdentifier))
          .ToImmutableArray()
      ));
  }

  public struct TLPXPromoSharedConfig {
    /// <summary>The folder the config was fetched from; the games' icons are under it.</summary>
    public readonly Url baseUrl;
    public TLPXPromoSharedConfig(Url baseUrl) { this.baseUrl = baseUrl; }
  }

  /// <summary>
  /// The cross-promotion config with what the player has seen of it: a game that comes in a download later than the
  /// player's first is new for a week, until opened.
  /// </summary>
  public class TLPXPromoStatefulConfig {
    const int NEW_FOR_DAYS = 7;

    public readonly TLPXPromoSharedConfig shared;
    public readonly IRxVal<Option<TLPXPromoConfig>> configProvider;
    /// <summary>The player's first download of the cross-promotion config.</summary>
    public readonly Download downloadedAt;
    public readonly ImmutableArray<XPromoGridButtonStatefulSettings> apps;

    public TLPXPromoStatefulConfig(TLPXPromoConfig config) {
      // One timestamp serves the whole build, so every default written during this call carries
      // the same time.
      var now = DateTime.Now;
      shared = config.shared;
      configProvider = RxVal.cached(config.some());
      // now is passed as the pref's default, so on a first run the download time equals each app's
      // first-seen time.
      downloadedAt = new Download(new LORVARELVersionID(PrefVal.player.dateTime("xpromo-first-downloaded-at", now).value));
      apps = xPromoGridButtonStatefulSettings(config, now, downloadedAt.id);
    }

    public static ImmutableArray<XPromoGridButtonStatefulSettings> xPromoGridButtonStatefulSettings(
      TLPXPromoConfig config, DateTime now, LORVARELVersionID firstDownload
    ) => config.apps.Select((app, idx) => {
      var firstSeen = PrefVal.player.dateTime($"xpromo-first-seen-{app.bundleIdentifier}", now).value;
      var opened = PrefVal.player.boolean($"xpromo-opened-{app.bundleIdentifier}");
      // The strict > keeps apps seen at the first download from being new. Example: an unopened
      // app first seen 3 days after the first download stays new until 7 days after it was first
      // seen.
      var isNew = RxRef.a(!opened.value && firstSeen > firstDownload.downloadedAt && now < firstSeen.AddDays(NEW_FOR_DAYS));
      // Each later change writes back: false stores the app as opened, and true clears that.
      isNew.subscribe(value => opened.value = !value);
      // The icon is loaded from the config's base url combined with the app's icon url, and the
      // app's list position is attached.
      return new XPromoGridButtonStatefulSettings(app.placed(idx, icon(config.shared.baseUrl + app.iconUrl)), isNew);
    }).ToImmutableArray();

    static Future<Texture2D> icon(Url url) =>
      ASync.asTexture(ASync.wwwFuture(new WWW(url))).asNonCancellable().dropError();
  }

  public struct XPromoGridButtonStatefulSettings {
    public readonly XPromoGridButtonSettings gridButtonSettings;
    public readonly IRxRef<bool> isNew;

    public XPromoGridButtonStatefulSettings(XPromoGridButtonSettings gridButtonSettings, IRxRef<bool> isNew) {
      this.gridButtonSettings = gridButtonSettings;
      this.isNew = isNew;
    }
  }
}

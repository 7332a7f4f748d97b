/*
 * Holds per-config values for the two configs the game waits on at start, the common one and the
 * game's own. ImmediateConfigsData keeps each one as an Option. It applies one function to both
 * with map, and it enumerates only the present ones, common first. ImmediateConfigData bundles a
 * config's name, fetch URLs and version, and ImmediateConfigs pairs two values that may be of
 * different types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Configuration;

namespace com.beltelor.ObroVia.Init {
  /// <summary>Something for each config the game waits for before it starts: the common one and the game's own.</summary>
  public struct ImmediateConfigsData<A> : IEnumerable<A> {
    public readonly Option<A> gameCommon, game;

    public ImmediateConfigsData(Option<A> gameCommon, Option<A> game) {
      this.gameCommon = gameCommon;
      this.game = game;
    }

    public ImmediateConfigsData<B> map<B>(Fn<A, B> f) => new ImmediateConfigsData<B>(gameCommon.map(f), game.map(f));

    /// <summary>
    /// Yields zero, one or two items: a None option is skipped rather than producing a placeholder.
    /// </summary>
    public IEnumerator<A> GetEnumerator() {
      foreach (var a in gameCommon) yield return a;
      foreach (var a in game) yield return a;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public struct ImmediateConfigData {
    public readonly string name;
    public readonly LORVARELConfigFetcherUrls urls;
    public readonly CfgVer cfgVer;

    public ImmediateConfigData(string name, LORVARELConfigFetcherUrls urls, CfgVer cfgVer) {
      this.name = name;
      this.urls = urls;
      this.cfgVer = cfgVer;
    }
  }

  public struct ImmediateConfigs<GameCommon, Game> {
    public readonly GameCommon gameCommon;
    public readonly Game game;

    public ImmediateConfigs(GameCommon gameCommon, Game game) {
      this.gameCommon = gameCommon;
      this.game = game;
    }
  }
}

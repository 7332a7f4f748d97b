/*
 * Plain holders describing how configs are fetched: a parser for the game config with the URLs to
 * try, plus a version, a second URL list and a fetch timeout.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Configuration;

namespace com.beltelor.ObroVia.Configuration 
{
	public struct GameConfigFetchInfo<A>
	{
		public readonly Config.Parser<A> parser;
		/// <summary>
		/// URLs for the game config, kept next to the parser that reads what they return.
		/// </summary>
		public readonly ImmutableArray<string> urls;

		public GameConfigFetchInfo(Config.Parser<A> parser, ImmutableArray<string> urls) {
			this.parser = parser;
			this.urls = urls;
		}
	}

	public struct ConfigInfo<A>
	{
		public readonly CfgVer version;
		public readonly GameConfigFetchInfo<A> game;
		public readonly ImmutableArray<string> obroVia;
		public readonly float fetchTimeoutS;

		public ConfigInfo(
			CfgVer version, GameConfigFetchInfo<A> game, ImmutableArray<string> obroVia, float fetchTimeoutS
		) {
			this.version = version;
			this.game = game;
			this.obroVia = obroVia;
			this.fetchTimeoutS = fetchTimeoutS;
		}
	}
}

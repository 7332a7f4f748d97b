/*
 * Pairs raw config JSON with the URLs it came from, giving value equality, a serializer for
 * caching, and two string views that show either the report URL or the fetch URL;
 * ConfigJsonWithURLAndCfgVer builds on all of these.
 */
using System;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Data.typeclasses.Str;

namespace com.beltelor.ObroVia.Configuration
{
	public struct ConfigJsonWithURL : IEquatable<ConfigJsonWithURL>
	{
		public readonly string json;
		public readonly ConfigFetcher.Urls urls;

		public ConfigJsonWithURL(string json, ConfigFetcher.Urls urls) {
			this.json = json;
			this.urls = urls;
		}

		/// <summary>
		/// The whole JSON text goes into the string, so the output can be long.
		/// </summary>
		public override string ToString() => $"{nameof(ConfigJsonWithURL)}[{urls}, {nameof(json)}={json}]";

		public bool Equals(ConfigJsonWithURL other) {
			return string.Equals(json, other.json) && urls.Equals(other.urls);
		}

		public override bool Equals(object obj) {
             if (ReferenceEquals(null, obj)) return false;
              return obj is ConfigJsonWithURL && Equals((ConfigJsonWithURL) obj);
        }

		public override int GetHashCode() {
			unchecked {
				// Multiplying the first hash by 397 before the XOR mixes the two parts so they
				// don't simply cancel; unchecked lets the product wrap instead of throwing in
				// checked builds.
				return ((json != null ? json.GetHashCode() : 0) * 397) ^ urls.GetHashCode();
			}
		}

		public static bool operator ==(ConfigJsonWithURL left, ConfigJsonWithURL right) {
			return left.Equals(right);
		}

		public static bool operator !=(ConfigJsonWithURL left, ConfigJsonWithURL right) {
			return !left.Equals(right);
		}

		/// <summary>
		/// Written as the JSON string followed by the Urls; on reading, the tuple is rebuilt into a
		/// struct and is never rejected at this step.
		/// </summary>
		public static readonly ISerializedRW<ConfigJsonWithURL> serializedRW =
			SerializedRW.map(
				SerializedRW.str.and(ConfigFetcher.Urls.serializedRW),
				t => new ConfigJsonWithURL(t._1, t._2).some(),
				c => F.t(c.json, c.urls)
			);

		public static readonly Str<ConfigJsonWithURL> reportStr = 
			new LambdaStr<ConfigJsonWithURL>(a => a.urls.reportUrl.ToString());

		public static readonly Str<ConfigJsonWithURL> fetchStr =
			new LambdaStr<ConfigJsonWithURL>(a => a.urls.fetchUrl.ToString());
	}
}

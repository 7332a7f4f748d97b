/*
 * Adds a config version to a ConfigJsonWithURL, composing the inner type's equality, hash,
 * serializer and string views. The serializer writes the JSON-with-URLs part first and the version
 * second, so stored data depends on that order. The report and fetch views reuse the inner views
 * and append the version.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration
{
	public struct ConfigJsonWithURLAndCfgVer : IEquatable<ConfigJsonWithURLAndCfgVer>
	{
		public readonly ConfigJsonWithURL configJson;
		public readonly CfgVer version;

		public ConfigJsonWithURLAndCfgVer(ConfigJsonWithURL configJson, CfgVer version) {
			this.configJson = configJson;
			this.version = version;
		}

		public bool Equals(ConfigJsonWithURLAndCfgVer other) {
			return configJson.Equals(other.configJson) && version.Equals(other.version);
		}

		public override bool Equals(object obj) {
          if (ReferenceEquals(null, obj)) return false;
           return obj is ConfigJsonWithURLAndCfgVer && Equals((ConfigJsonWithURLAndCfgVer) obj);
        }

		public override int GetHashCode() {
			unchecked {
				// Same 397 mixing as in ConfigJsonWithURL; a default version contributes a hash of
				// 0.
				return (configJson.GetHashCode() * 397) ^ version.GetHashCode();
			}
		}

		public static bool operator ==(ConfigJsonWithURLAndCfgVer left, ConfigJsonWithURLAndCfgVer right) {
			return left.Equals(right);
		}

		public static bool operator !=(ConfigJsonWithURLAndCfgVer left, ConfigJsonWithURLAndCfgVer right) {
			return !left.Equals(right);
		}

		public override string ToString() => $"{nameof(ConfigJsonWithURLAndCfgVer)}[" +
			$"{nameof(version)}={version}, " +
			$"{nameof(configJson)}={configJson}" +
		"]";

		public static readonly ISerializedRW<ConfigJsonWithURLAndCfgVer> serializedRW =
			SerializedRW.map(
				ConfigJsonWithURL.serializedRW.and(CfgVer.serializedRW),
				t => new ConfigJsonWithURLAndCfgVer(t._1, t._2).some(),
				c => F.t(c.configJson, c.version)
			);

		/// <summary>
		/// Renders configJson with the given view, then a space and the version's ToString, so a
		/// version "3" gives the URL followed by " CfgVer(3)".
		/// </summary>
		private string strString(Str<ConfigJsonWithURL> str) =>
			$"{str.asString(configJson)} {version}";

		/// <summary>
		/// Both views go through strString, so they differ only in which URL is shown.
		/// </summary>
		public static readonly Str<ConfigJsonWithURLAndCfgVer> reportStr = 
			new Str.LambdaStr<ConfigJsonWithURLAndCfgVer>(a => a.strString(ConfigJsonWithURL.reportStr));

		public static readonly Str<ConfigJsonWithURLAndCfgVer> fetchStr =
			new Str.LambdaStr<ConfigJsonWithURLAndCfgVer>(a => a.strString(ConfigJsonWithURL.fetchStr));
	}
}

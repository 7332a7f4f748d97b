/*
 * Wraps a config version string in its own value type, with ordinal string equality and a
 * serializer that stores the version as a plain string.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration
{
	public struct CfgVer : IEquatable<CfgVer>
	{
		public readonly string value;

		public CfgVer(string value) {
			this.value = value;
		}

		public override string ToString() => $"{GetType().Name}({value})";

		public bool Equals(CfgVer other) {
			return string.Equals(value, other.value);
		}

		public override bool Equals(object obj) {
             if (ReferenceEquals(null, obj)) return false;
              return obj is CfgVer && Equals((CfgVer) obj);
        }

		public override int GetHashCode() {
			// A default struct holds a null string; it hashes to 0 rather than throwing, and two
			// null versions compare equal.
			return value != null ? value.GetHashCode() : 0;
		}

		public static bool operator ==(CfgVer left, CfgVer right) {
			return left.Equals(right);
		}

		public static bool operator !=(CfgVer left, CfgVer right) {
			return !left.Equals(right);
		}

		/// <summary>
		/// Reads and writes the bare string; the read mapping always wraps the string in Some, so
		/// any stored string becomes a version.
		/// </summary>
		public static readonly ISerializedRW<CfgVer> serializedRW =
			SerializedRW.map(
				SerializedRW.str,
				s => new CfgVer(s).some(),
				cfgVer => cfgVer.value
			);
	}
}

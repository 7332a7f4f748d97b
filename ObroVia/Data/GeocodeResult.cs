/*
 * Value type holding a country code string; equality, hashing and the == and != operators all
 * compare that single string.
 */
using System;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Data
{
	public struct GeocodeResult : IEquatable<GeocodeResult>
	{
		public readonly string countryCode;

		public GeocodeResult(string countryCode) {
			this.countryCode = countryCode;
		}

		public bool Equals(GeocodeResult other) {
			return string.Equals(countryCode, other.countryCode);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			return obj is GeocodeResult && Equals((GeocodeResult) obj);
		}

		public override int GetHashCode() {
			// A default instance has a null code and hashes to 0.
			return countryCode != null ? countryCode.GetHashCode() : 0;
		}

		public static bool operator ==(GeocodeResult left, GeocodeResult right) {
			return left.Equals(right);
		}

		public static bool operator !=(GeocodeResult left, GeocodeResult right) {
			return !left.Equals(right);
		}

		public override string ToString() {
			// Uses the runtime type name, producing output like GeocodeResult[countryCode=..., ].
			return $"{GetType().Name}[" +
				$"{nameof(countryCode)}={countryCode}, " +
			"]";
		}
	}
}

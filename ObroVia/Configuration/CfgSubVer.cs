/*
 * Wraps an int sub-version in its own value type so it can't be mixed up with a plain int;
 * equality, hashing and the == and != operators all compare only that int.
 */
using System;

namespace com.beltelor.ObroVia.Configuration
{
	/// <summary>
	/// A sub-version of a given <see cref="CfgVer"/>.
	/// </summary>
	public struct CfgSubVer : IEquatable<CfgSubVer>
	{
		public readonly int value;

		public CfgSubVer(int value) {
			this.value = value;
		}

		public override string ToString() => $"{GetType().Name}({value})";

		public bool Equals(CfgSubVer other) => value == other.value;

		public override bool Equals(object obj) {
         if (ReferenceEquals(null, obj)) return false;
          return obj is CfgSubVer && Equals((CfgSubVer) obj);
        }

		/// <summary>
		/// The int itself serves as the hash, so equal sub-versions always hash equally.
		/// </summary>
		public override int GetHashCode() => value;

		public static bool operator ==(CfgSubVer left, CfgSubVer right) => left.Equals(right);

		public static bool operator !=(CfgSubVer left, CfgSubVer right) => !left.Equals(right);
	}
}

/*
 * A value key for an NG file built from an MD5 hash, with equality decided by Utility.AreEqual on
 * the hash bytes.
 */
using System;
using System.Linq;

namespace Ixrodor.Frontend.Visualets {
	struct NgFileSignature {
		public readonly byte[] Hash;
		readonly int hashCode;
		public NgFileSignature( byte[] md5hash ) {
			this.Hash = md5hash;
			this.hashCode = 0;
			// XORs the four 32-bit words of the first 16 bytes; BitConverter throws if the array
			// is shorter.
			hashCode ^= BitConverter.ToInt32( this.Hash, 0 );
			hashCode ^= BitConverter.ToInt32( this.Hash, 4 );
			hashCode ^= BitConverter.ToInt32( this.Hash, 8 );
			hashCode ^= BitConverter.ToInt32( this.Hash, 12 );
		}
		public override bool Equals( object obj ) {
			NgFileSignature other = (NgFileSignature)obj;
			return Utility.AreEqual( this.Hash, other.Hash );
		}
		public override int GetHashCode() {
			return this.hashCode;
		}
		public override String ToString() {
			// Uppercase hex octets joined by dashes.
			return String.Join( "-", this.Hash.Select( octet => octet.ToString( "X2" ) ).ToArray() );
		}
	}

}

// Stand-in for the Crc32C library: a HashAlgorithm computing CRC-32C (Castagnoli) through System.IO.Hashing.
using System;
using System.IO.Hashing;

namespace Crc32C
{
	public class Crc32 : System.Security.Cryptography.HashAlgorithm
	{
		System.IO.Hashing.Crc32 crc = new System.IO.Hashing.Crc32(Crc32ParameterSet.Crc32C);
		public Crc32() { HashSizeValue = 32; }
		public override void Initialize() => crc.Reset();
		protected override void HashCore(byte[] array, int ibStart, int cbSize) => crc.Append(new ReadOnlySpan<byte>(array, ibStart, cbSize));
		protected override byte[] HashFinal() { byte[] hash = crc.GetCurrentHash(); crc.Reset(); return hash; }
	}
}

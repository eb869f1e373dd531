namespace Jalvivio.Common.Utils.Zlib
{
	/// <summary>
	/// Adler-32 checksum as used by zlib: s1 sums the bytes and s2 sums the running s1 values, both
	/// modulo 65521.
	/// </summary>
	sealed class Adler32
	{
		// largest prime smaller than 65536
		private const int BASE = 65521;
		// NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
		private const int NMAX = 5552;

		// The sum of the adler checksums cannot exceed an unsigned int variable's 
		// maximum limit during the calculation process. Therefore, NMAX needs to 
		// be calibrated and followed by a modulo operation.

		public Adler32()
		{
		}

		/// <summary>
		/// Pass 1 as the starting adler for a new stream; a null buffer also returns 1. Example:
		/// "a" (97) gives s1 = 98, s2 = 98, result 0x00620062.
		/// </summary>
		internal long adler32(long adler, byte[] buf, int index, int len)
		{
			if (buf == null) return 1L;

			long s1 = adler & 0xffff;
			long s2 = (adler >> 16) & 0xffff;

			while (len > 0)
			{
				// Reducing modulo BASE at most every NMAX bytes keeps s2 inside 32 bits, which
				// matches the unsigned zlib implementation.
				int k = len < NMAX?len:NMAX;
				len -= k;
				while (k >= 16)
				{
					// Masking with 0xff keeps the byte value 0..255 when the arithmetic is widened
					// to long.
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					k -= 16;
				}
				if (k != 0)
				{
					do
					{
						s1 += (buf[index++] & 0xff); s2 += s1;
					}
					while (--k != 0);
				}
				s1 %= BASE;
				s2 %= BASE;
			}
			return ((s2 << 16) | s1);
		}
		}
	}

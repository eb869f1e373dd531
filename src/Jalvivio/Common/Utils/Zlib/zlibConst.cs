namespace Jalvivio.Common.Utils.Zlib
{
	/// <summary>
	/// Compression levels as zlib numbers them: 0 stores, 1 is the fastest, 9 the smallest and -1
	/// zlib's default (level 6).
	/// </summary>
	public static class zlibConst
	{
		public const int Z_NO_COMPRESSION = 0;
		public const int Z_BEST_SPEED = 1;
		public const int Z_BEST_COMPRESSION = 9;
		public const int Z_DEFAULT_COMPRESSION = -1;
	}
}

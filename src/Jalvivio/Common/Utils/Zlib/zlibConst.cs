namespace Jalvivio.Common.Utils.Zlib
{
	/// <summary>
	/// zlib's default compression level (-1, level 6): the one level the callers ask for.
	/// </summary>
	public static class zlibConst
	{
		public const int Z_DEFAULT_COMPRESSION = -1;
	}
}

/*
 * An IOException subtype with an optional message and no added members.
 */
using System.IO;

namespace Jalvivio.Common.Utils.Zlib
{
	internal class ZStreamException : IOException
	{
		public ZStreamException()
		{
		}
		public ZStreamException(string s) : base(s)
		{
		}
	}
}

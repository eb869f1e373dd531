using System.IO;
using System.IO.Compression;

namespace Jalvivio.Common.Utils.Zlib
{
	/// <summary>
	/// Reads the inflated bytes of a zlib stream (header, deflate data, Adler-32 trailer). Read()
	/// gives one byte, or -1 once the data is exhausted; read(buffer, offset, count) gives the
	/// number of bytes read, or -1 at the end. Closing it closes the source stream.
	/// </summary>
	public class ZInputStream : BinaryReader
	{
		public ZInputStream(Stream input)
			: base(new ZLibStream(input, CompressionMode.Decompress, false))
		{
		}

		public override int Read()
		{
			try
			{
				return BaseStream.ReadByte();
			}
			catch (InvalidDataException e)
			{
				throw new ZStreamException(e.Message);
			}
		}

		public int read(byte[] buffer, int offset, int count)
		{
			int n;
			try
			{
				n = BaseStream.Read(buffer, offset, count);
			}
			catch (InvalidDataException e)
			{
				throw new ZStreamException(e.Message);
			}
			return (n == 0 && count > 0) ? -1 : n;
		}
	}
}

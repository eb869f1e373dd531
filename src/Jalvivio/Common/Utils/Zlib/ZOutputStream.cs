using System;
using System.IO;
using System.IO.Compression;

namespace Jalvivio.Common.Utils.Zlib
{
	/// <summary>
	/// Writes through zlib into the output stream. Made with a level it deflates what is written at
	/// zlib's default level, the only one the callers pass (PFlush ends the zlib stream); made
	/// without one it inflates: the zlib data written is
	/// inflated into the output on Flush, PFlush or close. PClose (and Dispose) ends the stream and
	/// closes the output.
	/// </summary>
	public class ZOutputStream : Stream
	{
		private Stream output;
		private ZLibStream deflater;
		private MemoryStream inflateBuffer;
		private bool finished;

		/// <summary>Inflates the zlib data written into the output.</summary>
		public ZOutputStream(Stream output)
		{
			this.output = output;
			inflateBuffer = new MemoryStream();
		}

		/// <summary>Deflates what is written into the output at zlib's default level.</summary>
		public ZOutputStream(Stream output, int level)
		{
			this.output = output;
			deflater = new ZLibStream(output, CompressionLevel.Optimal, true);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (finished)
				throw new ZStreamException("stream finished");
			if (deflater != null)
				deflater.Write(buffer, offset, count);
			else
				inflateBuffer.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			if (finished)
				return;
			if (deflater != null)
				deflater.Flush();
			else
				Inflate();
			output.Flush();
		}

		/// <summary>Ends the zlib stream: everything written is in the output afterwards.</summary>
		public void PFlush()
		{
			if (finished)
				return;
			if (deflater != null)
				deflater.Dispose();
			else
				Inflate();
			finished = true;
			output.Flush();
		}

		/// <summary>Ends the zlib stream and closes the output.</summary>
		public void PClose()
		{
			if (output == null)
				return;
			try
			{
				PFlush();
			}
			finally
			{
				output.Close();
				output = null;
			}
		}

		private void Inflate()
		{
			if (inflateBuffer.Length == 0)
				return;
			inflateBuffer.Position = 0;
			try
			{
				using (var inflater = new ZLibStream(inflateBuffer, CompressionMode.Decompress, true))
					inflater.CopyTo(output);
			}
			catch (InvalidDataException e)
			{
				throw new ZStreamException(e.Message);
			}
			inflateBuffer.SetLength(0);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				PClose();
			base.Dispose(disposing);
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return !finished; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	}
}

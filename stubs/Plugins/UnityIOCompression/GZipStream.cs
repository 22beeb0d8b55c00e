// Stand-in for the Unity.IO.Compression package (a port of .NET's gzip stream) over System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
	public enum CompressionMode { Decompress = 0, Compress = 1 }

	public class GZipStream : System.IO.Compression.GZipStream
	{
		public GZipStream(Stream stream, CompressionMode mode) : base(stream, (System.IO.Compression.CompressionMode)mode) { }

		public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen) : base(stream, (System.IO.Compression.CompressionMode)mode, leaveOpen) { }

		/// <summary>
		/// Loops base reads until count bytes arrive or the stream ends.
		/// </summary>
		public override int Read(byte[] array, int offset, int count)
		{
			int total = 0, n;
			while (total < count && (n = base.Read(array, offset + total, count - total)) > 0) total += n;
			return total;
		}
	}
}

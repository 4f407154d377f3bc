// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.IO.Compression.ZipHelper: reading zip entries into memory
// and packing byte streams with GZip.
using System.IO;
using System.IO.Compression;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO.Compression
{
	public static class ZipHelper
	{
		public static ChunkedMemoryBuffer ToBuffer(this ZipArchiveEntry entry)
		{
			using (var stream = entry.Open())
				return new ChunkedMemoryBuffer(stream);
		}

		public static byte[] ToArray(this ZipArchiveEntry entry)
		{
			using (var stream = entry.Open())
			using (var copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return copy.ToArray();
			}
		}

		/// <summary>
		/// Packs the rest of <paramref name="stream"/> with GZip.
		/// </summary>
		public static ChunkedMemoryBuffer CompressBytes(this Stream stream)
		{
			using (var result = new ChunkedMemoryStream())
			{
				using (var zip = new GZipStream(result, CompressionMode.Compress, true))
					stream.CopyTo(zip);

				return result.ToBuffer();
			}
		}

		/// <summary>
		/// Unpacks the GZip data in <paramref name="stream"/>, read from its start.
		/// </summary>
		public static ChunkedMemoryBuffer DecompressBytes(this Stream stream)
		{
			if (stream.CanSeek)
				stream.Position = 0;

			using (var zip = new GZipStream(stream, CompressionMode.Decompress, true))
			using (var result = new ChunkedMemoryStream())
			{
				zip.CopyTo(result);
				return result.ToBuffer();
			}
		}
	}
}

// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.IO.StreamHelper: stream utilities.
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO
{
	public static class StreamHelper
	{
		/// <summary>
		/// Reads <paramref name="stream"/> from its start, where it can seek, else from its current position, to its end.
		/// </summary>
		public static byte[] StreamToArray(Stream stream)
		{
			if (stream is MemoryStream memoryStream)
				return memoryStream.ToArray();

			if (stream.CanSeek)
				stream.Position = 0;

			using (var copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return copy.ToArray();
			}
		}
	}
}

// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.IO.ChunkedMemoryStream: a growing memory stream whose
// content can be taken as a ChunkedMemoryBuffer.
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO
{
	public class ChunkedMemoryStream : MemoryStream
	{
		public ChunkedMemoryStream()
		{
		}

		/// <summary>
		/// Creates a stream holding a copy of <paramref name="buffer"/>, positioned at its start.
		/// </summary>
		public ChunkedMemoryStream(ChunkedMemoryBuffer buffer)
		{
			if (buffer != null)
			{
				var data = buffer.GetData();
				Write(data, 0, data.Length);
				Position = 0;
			}
		}

		public ChunkedMemoryStream(byte[] data)
			: this(new ChunkedMemoryBuffer(data))
		{
		}

		/// <summary>
		/// Returns the whole content of the stream, independent of its position.
		/// </summary>
		public ChunkedMemoryBuffer ToBuffer()
		{
			return new ChunkedMemoryBuffer(ToArray());
		}
	}
}

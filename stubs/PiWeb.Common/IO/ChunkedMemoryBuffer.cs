// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.IO.ChunkedMemoryBuffer: an unchangeable block of bytes
// held in memory, compared by content.
using System;
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO
{
	public sealed class ChunkedMemoryBuffer : IEquatable<ChunkedMemoryBuffer>
	{
		#region members

		private readonly byte[] _Data;
		private int? _HashCode;

		#endregion

		#region constructors

		public ChunkedMemoryBuffer()
			: this(Array.Empty<byte>())
		{
		}

		public ChunkedMemoryBuffer(byte[] data)
		{
			_Data = data != null ? (byte[])data.Clone() : Array.Empty<byte>();
		}

		/// <summary>
		/// Reads the content of <paramref name="stream"/> (see <see cref="StreamHelper.StreamToArray"/>).
		/// </summary>
		public ChunkedMemoryBuffer(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			_Data = StreamHelper.StreamToArray(stream);
		}

		#endregion

		#region properties

		public int Length => _Data.Length;

		public byte this[int index] => _Data[index];

		#endregion

		#region methods

		public static ChunkedMemoryBuffer ReadAllBytes(string path)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				return new ChunkedMemoryBuffer(stream);
		}

		public ChunkedMemoryStream ToStream()
		{
			return new ChunkedMemoryStream(this);
		}

		public byte[] ToArray()
		{
			return (byte[])_Data.Clone();
		}

		public void WriteToStream(Stream stream)
		{
			stream.Write(_Data, 0, _Data.Length);
		}

		internal byte[] GetData()
		{
			return _Data;
		}

		public bool Equals(ChunkedMemoryBuffer other)
		{
			if (ReferenceEquals(this, other))
				return true;
			if (other == null || other._Data.Length != _Data.Length || other.GetHashCode() != GetHashCode())
				return false;

			for (var i = 0; i < _Data.Length; i++)
			{
				if (_Data[i] != other._Data[i])
					return false;
			}

			return true;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ChunkedMemoryBuffer);
		}

		public override int GetHashCode()
		{
			if (!_HashCode.HasValue)
			{
				unchecked
				{
					var hash = (int)2166136261;
					foreach (var b in _Data)
						hash = (hash ^ b) * 16777619;
					_HashCode = hash;
				}
			}

			return _HashCode.Value;
		}

		#endregion
	}
}

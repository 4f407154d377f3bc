// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.IO.HashedMemoryBuffer: a ChunkedMemoryBuffer with its MD5
// hash. The buffer may be loaded later through a data handler; until then MD5 and length come from the caller.
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO
{
	public sealed class HashedMemoryBuffer : IEquatable<HashedMemoryBuffer>
	{
		#region members

		private readonly object _Lock = new object();
		private ChunkedMemoryBuffer _Buffer;
		private Guid? _MD5;
		private readonly int _Length;

		#endregion

		#region constructors

		public HashedMemoryBuffer(ChunkedMemoryBuffer buffer)
		{
			_Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
			_Length = buffer.Length;
		}

		public HashedMemoryBuffer(byte[] data)
			: this(new ChunkedMemoryBuffer(data))
		{
		}

		/// <summary>
		/// Creates a buffer whose content is fetched by <paramref name="dataHandler"/> on first access.
		/// </summary>
		public HashedMemoryBuffer(Func<ChunkedMemoryBuffer> dataHandler, Guid? md5, int length)
		{
			DataHandler = dataHandler ?? throw new ArgumentNullException(nameof(dataHandler));
			_MD5 = md5;
			_Length = length;
		}

		#endregion

		#region properties

		/// <summary>
		/// The function that still has to load the content, or <see langword="null"/> once the content is in memory.
		/// </summary>
		public Func<ChunkedMemoryBuffer> DataHandler { get; private set; }

		public ChunkedMemoryBuffer Buffer
		{
			get
			{
				lock (_Lock)
				{
					if (_Buffer == null)
					{
						_Buffer = DataHandler() ?? new ChunkedMemoryBuffer();
						DataHandler = null;
					}

					return _Buffer;
				}
			}
		}

		public Guid MD5
		{
			get
			{
				lock (_Lock)
				{
					if (!_MD5.HasValue)
						_MD5 = HashBuilder.ComputeHash(Buffer.ToStream());

					return _MD5.Value;
				}
			}
		}

		public int Length => _Buffer?.Length ?? _Length;

		#endregion

		#region methods

		public bool Equals(HashedMemoryBuffer other)
		{
			if (ReferenceEquals(this, other))
				return true;

			return other != null && Length == other.Length && MD5 == other.MD5;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as HashedMemoryBuffer);
		}

		public override int GetHashCode()
		{
			return MD5.GetHashCode();
		}

		#endregion
	}
}

// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.RawDataEntry: raw data read from a node.
using System;
using System.IO;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public sealed class RawDataEntry
	{
		private readonly ChunkedMemoryBuffer _Data;

		public RawDataEntry(string name, ChunkedMemoryBuffer data, Guid? md5 = null)
		{
			Name = name;
			_Data = data ?? new ChunkedMemoryBuffer();
			MaybeMD5 = md5;
		}

		public string Name { get; }

		/// <summary>
		/// The MD5 hash stored with the data, if any.
		/// </summary>
		public Guid? MaybeMD5 { get; }

		public int? Length => _Data.Length;

		public HashedMemoryBuffer GetSerializedObjectBuffer()
		{
			return MaybeMD5.HasValue
				? new HashedMemoryBuffer(() => _Data, MaybeMD5, _Data.Length)
				: new HashedMemoryBuffer(_Data);
		}

		public Stream GetSerializedObjectStream()
		{
			return _Data.ToStream();
		}
	}
}

// Stand-in for the raw-data client library: the description of one raw data file.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public class RawDataInformation
	{
		private int _Key;

		public RawDataInformation()
		{ }

		public RawDataInformation( RawDataTargetEntity target, int key )
		{
			Target = target;
			Key = key;
		}

		public RawDataInformation( RawDataInformation other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof( other ) );
			Target = other.Target;
			_Key = other._Key;
			KeySpecified = other.KeySpecified;
			FileName = other.FileName;
			MimeType = other.MimeType;
			Size = other.Size;
			MD5 = other.MD5;
			Created = other.Created;
			LastModified = other.LastModified;
		}

		public RawDataTargetEntity Target { get; set; }

		/// <summary>The number of the file within its target entity; setting it marks it as given.</summary>
		public int Key
		{
			get => _Key;
			set
			{
				_Key = value;
				KeySpecified = true;
			}
		}

		/// <summary>False for raw data that has no key yet (it gets the next free one when written).</summary>
		public bool KeySpecified { get; set; }

		public string FileName { get; set; }

		public string MimeType { get; set; }

		public int Size { get; set; }

		/// <summary>The MD5 checksum of the content.</summary>
		public Guid MD5 { get; set; }

		public DateTime Created { get; set; }

		public DateTime LastModified { get; set; }

		public override string ToString() => FileName;
	}
}

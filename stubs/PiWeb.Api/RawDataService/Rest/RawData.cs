// Stand-in for the raw-data client library: a raw data file with its description and content.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public sealed class RawData : RawDataInformation
	{
		public RawData( RawDataInformation information, byte[] data )
			: base( information )
		{
			Data = data;
		}

		/// <summary>The description alone, without the content.</summary>
		public RawDataInformation Information => new RawDataInformation( this );

		public byte[] Data { get; }
	}
}

// Stand-in for the raw-data client library: lists, reads and writes the raw data (files) of parts, characteristics, measurements and values.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public interface IInternalRawDataServiceRestClient : IDisposable
	{
		/// <summary>The descriptions of the raw data of the entities.</summary>
		Task<RawDataInformation[]> ListRawData( RawDataTargetEntity[] targets, CancellationToken cancellationToken = default );

		/// <summary>The content of the raw data, or null if it does not exist.</summary>
		Task<byte[]> GetRawData( RawDataInformation information, CancellationToken cancellationToken = default );

		/// <summary>A thumbnail of the raw data, or null if it has none.</summary>
		Task<byte[]> GetRawDataThumbnail( RawDataInformation information, CancellationToken cancellationToken = default );

		/// <summary>Adds the raw data, or replaces the raw data with the same target and key; a missing key takes the next free one.</summary>
		Task CreateRawData( RawDataInformation information, byte[] data, CancellationToken cancellationToken = default );
	}
}

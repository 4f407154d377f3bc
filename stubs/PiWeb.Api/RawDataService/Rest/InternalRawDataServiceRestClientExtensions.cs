// Stand-in for the raw-data client library: shortcuts for listing raw data.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public static class InternalRawDataServiceRestClientExtensions
	{
		/// <summary>The raw data of the parts; with <paramref name="filter"/>, only the files whose name contains it.</summary>
		public static async Task<RawDataInformation[]> ListRawDataForParts( this IInternalRawDataServiceRestClient client, Guid[] partUuids, string filter = default, CancellationToken cancellationToken = default )
		{
			var result = await client.ListRawData( ( partUuids ?? new Guid[ 0 ] ).Select( RawDataTargetEntity.CreateForPart ).ToArray(), cancellationToken ).ConfigureAwait( false );
			return string.IsNullOrEmpty( filter ) ? result : result.Where( i => i.FileName?.IndexOf( filter, StringComparison.OrdinalIgnoreCase ) >= 0 ).ToArray();
		}
	}
}

/*
 * Adds single-item convenience overloads to IRawDataService by routing each call through the
 * service's array-based overloads.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;
    /// <summary>
    /// Provides legacy/convinience methods.
    /// </summary>
    public static class RawDataServiceExtensions
    {
        /// <summary>
        /// Sends a one-element array and returns the first result. If the service returns an empty
        /// array, the result is the default value.
        /// </summary>
        public static async Task<RawData> GetRawData(this IRawDataService service, RawDataInformation info, CancellationToken cancellationToken = default)
            => (await service.GetRawData(new[] { info }, cancellationToken).ConfigureAwait(false)).FirstOrDefault();

        /// <summary>
        /// The entity is wrapped in a one-element array, so the result is whatever the batch
        /// overload returns for that entity.
        /// </summary>
        public static Task<RawDataInformation[]> GetRawDataInfo(this IRawDataService service, RawDataTargetEntity entity, CancellationToken cancellationToken = default)
            => service.GetRawDataInfo(new[] { entity }, cancellationToken);
    }
}

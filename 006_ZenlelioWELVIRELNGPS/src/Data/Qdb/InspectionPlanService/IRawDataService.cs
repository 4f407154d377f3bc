/*
 * Asynchronous access to raw data: first look up information for target entities, then use that
 * information to fetch contents or a thumbnail, or write raw data back.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    using System.Threading;
    using System.Threading.Tasks;
    using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

    public interface IRawDataService
    {
        Task<RawDataInformation[]> GetRawDataInfo(RawDataTargetEntity[] entities, CancellationToken cancellationToken);

        Task<RawData[]> GetRawData(RawDataInformation[] infos, CancellationToken cancellationToken);

        Task<byte[]> GetRawDataThumbnail(RawDataInformation info, CancellationToken cancellationToken);

        /// <summary>
        /// Writing takes no cancellation token, unlike the reads.
        /// </summary>
        Task WriteRawData(RawData rawData);
    }
}

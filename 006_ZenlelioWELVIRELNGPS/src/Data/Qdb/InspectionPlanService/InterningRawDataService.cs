/*
 * Wraps another raw data service and serves raw data content from an intern list keyed by MD5
 * whenever the content is already held. Only the missing items are fetched, and what comes back is
 * interned for later calls. Info, thumbnail and write calls pass straight through uncached.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;

    public class InterningRawDataService : IRawDataService
    {
        private readonly RawDataInternList _InternList = new RawDataInternList();
        private readonly IRawDataService _RawDataService;

        public InterningRawDataService(IRawDataService rawDataService)
        {
            _RawDataService = rawDataService ?? throw new System.ArgumentNullException(nameof(rawDataService));
        }

        public Task<RawDataInformation[]> GetRawDataInfo(RawDataTargetEntity[] entities, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _RawDataService.GetRawDataInfo(entities, cancellationToken);
        }

        private static readonly RawData[] EmptyRawDatas = new RawData[0];

        public async Task<RawData[]> GetRawData(RawDataInformation[] infos, CancellationToken cancellationToken = default(CancellationToken))
        {
            // An empty request returns a shared empty array without calling the inner service.
            if (infos.Length == 0)
            {
                return EmptyRawDatas;
            }

            var rawDatas = new List<RawData>(infos.Length);
            var toGetFromService = new List<RawDataInformation>(infos.Length);
            // Cached hits are added first, in input order, and fetched results are appended after
            // them, so the output order can differ from infos. Example: for [a, b, c] with only b
            // cached, the result is b, then a and c in the order the service returns them.
            foreach (RawDataInformation info in infos)
            {
                var cachedRawData = _InternList.GetRawDataContent(info.MD5);
                if (cachedRawData != null)
                {
                    rawDatas.Add(new RawData(info, cachedRawData));
                }
                else
                {
                    toGetFromService.Add(info);
                }
            }

            if (toGetFromService.Count > 0)
            {
                // The inner service is called once, with all misses in one batch, and
                // ConfigureAwait(false) avoids resuming on the caller's context.
                RawData[] result = await _RawDataService.GetRawData(toGetFromService.ToArray(), cancellationToken).ConfigureAwait(false);
                rawDatas.AddRange(result);
                // Interning after the fetch means a later request for the same MD5 is answered
                // from the list without a service call.
                _InternList.Intern(result);
            }

            return rawDatas.ToArray();
        }

        public Task<byte[]> GetRawDataThumbnail(RawDataInformation info, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _RawDataService.GetRawDataThumbnail(info, cancellationToken);
        }

        public Task WriteRawData(RawData rawData)
        {
            return _RawDataService.WriteRawData(rawData);
        }
    }
}

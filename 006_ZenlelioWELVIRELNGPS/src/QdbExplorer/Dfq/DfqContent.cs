/*
 * Collects a snapshot from the data service: the configuration, all catalogs, the parts at the
 * given paths, their characteristics and their measurements. Create fetches the parts first and
 * then reuses the paths of the returned parts, not the requested ones, for the characteristic and
 * measurement queries. Every request is awaited before the next one starts, so the calls run one
 * at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.QdbExplorer.Dfq
{
    public class DfqContent
    {
        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private DfqContent(
            Configuration configuration,
            IEnumerable<Catalog> catalogs,
            IEnumerable<InspectionPlanBase> inspectionPlans,
            IEnumerable<DataMeasurement> measurements)
        {
            this.Configuration = configuration;
            // ToArray fixes the sequences as arrays, so the properties return stable data that is
            // not evaluated again.
            this.Catalogs = catalogs.ToArray();
            this.InspectionPlans = new InspectionPlanCollection(inspectionPlans);
            this.Measurements = measurements.ToArray();
        }

        public Configuration Configuration { get; }
        public Catalog[] Catalogs { get; }
        public InspectionPlanCollection InspectionPlans { get; }
        public DataMeasurement[] Measurements { get; }

        public static async Task<DfqContent> Create(
            DataService.Rest.IInternalDataServiceRestClient dataService,
            PathInformation[] partPaths,
            System.Guid[] measurementUuids)
        {
            var parts = (await FetchAllParts(dataService, partPaths).ConfigureAwait(false)).ToArray();
            var partPathes = parts.Select(p => p.Path).ToArray();
            Configuration configuration = await dataService.GetConfiguration().ConfigureAwait(false);
            Catalog[] catalogs = await dataService.GetAllCatalogs().ConfigureAwait(false);
            var characteristics = (await FetchAllCharacteristics(dataService, partPathes).ConfigureAwait(false)).ToArray();
            var measurementValues = await FetchAllMeasurements(dataService, partPathes, measurementUuids).ConfigureAwait(false);
            // Parts come first in the combined plan sequence, followed by the characteristics.
            return new DfqContent(configuration, catalogs, parts.Cast<InspectionPlanBase>().Concat(characteristics), measurementValues);
        }

        private static async Task<InspectionPlanCharacteristic[]> FetchAllCharacteristics(DataService.Rest.IInternalDataServiceRestClient dataService,
            PathInformation[] partPaths)
        {
            var result = new List<InspectionPlanCharacteristic>();
            foreach (PathInformation partPath in partPaths)
            {
                // Results for each part are appended in the order of the part paths.
                var partResult = await dataService.GetCharacteristics(partPath, ushort.MaxValue, null, false).ConfigureAwait(false);
                result.AddRange(partResult);
            }

            return result.ToArray();
        }

        private static async Task<DataMeasurement[]> FetchAllMeasurements(DataService.Rest.IInternalDataServiceRestClient dataService,
            PathInformation[] partPaths,
            System.Guid[] measurementUuids)
        {
            // A null or empty UUID array falls back to the per-part loop below. A non-empty array
            // sends one request filtered only by those UUIDs, with a null path, so the part paths
            // play no role.
            if (measurementUuids != null && measurementUuids.Any())
            {
                var filter = new MeasurementValueFilterAttributes { MeasurementUuids = measurementUuids };
                return (await dataService.GetMeasurementValues(null, filter).ConfigureAwait(false)).ToArray();
            }

            var result = new List<DataMeasurement>();
            foreach (PathInformation partPath in partPaths)
            {
                var partResult =
                    await dataService.GetMeasurementValues(partPath, null).ConfigureAwait(false);
                result.AddRange(partResult);
            }

            return result.ToArray();
        }

        private static async Task<InspectionPlanPart[]> FetchAllParts(DataService.Rest.IInternalDataServiceRestClient dataService,
            PathInformation[] partPaths)
        {
            var result = new List<InspectionPlanPart>();
            foreach (PathInformation partPath in partPaths)
            {
                // ushort.MaxValue is the largest value this argument accepts. Each path's results
                // are appended in the order of the input paths.
                var partResult = await dataService.GetParts(partPath, null, ushort.MaxValue, null, false).ConfigureAwait(false);
                result.AddRange(partResult);
            }

            return result.ToArray();
        }
    }
}

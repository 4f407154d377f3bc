/*
 * Plugs VolumeItem into the general raw-data asset provider, giving each instance its own new
 * asset table and cache. For each raw-data entry the base class hands over, it builds exactly one
 * volume item and decompresses it immediately.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    /// <summary>
    /// Represents a VolumeProvider.
    /// </summary>
    public class VolumeProvider : RawDataAssetProvider<VolumeItem>
    {
        /// <inheritdoc />
        public VolumeProvider(IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService, IMeasurementService measurementService, IRawDataService rawDataService)
            : base(inspectionPlanLookupService, dataBindingService, measurementService, rawDataService, new RawDataAssetTable<VolumeItem>(), new RawDataAssetCache<VolumeItem>())
        {
        }

        /// <summary>
        /// Creates the assets.
        /// </summary>
        /// <param name="data">The raw data.</param>
        /// <param name="measurement">The related measurement.</param>
        /// <returns>The assets.</returns>
        protected override IReadOnlyCollection<VolumeItem> CreateAssetsFromRawData(PiWeb.Api.RawDataService.Rest.RawData data, GroupedMeasurement measurement)
        {
            // If loading fails, the constructor records LoadError instead of throwing, so the item
            // is still created and returned.
            var item = new VolumeItem(data);
            // Decompresses immediately so that later slice reads use the uncompressed volume; when
            // the load had failed, there is nothing to decompress and this does nothing.
            item.Refresh();
            // Always a one-element array: one raw-data file yields exactly one volume item.
            return new[] { item };
        }
    }
}

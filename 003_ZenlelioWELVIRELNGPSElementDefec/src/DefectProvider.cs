/*
 * Turns raw data files into DefectItems and hands them to elements. CreateAssetsFromRawData reads
 * a file as a defect form plot and tags each defect with the characteristic and measurement from
 * the raw data target. Where the target names no measurement, it uses the grouped measurement's
 * UUID instead. UpdateCachedRawData tags cached items again for a new target. GetAssetListInternal
 * first looks for a parent element that filters defects by index and otherwise leaves the work to
 * the base provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// Reads defect plots from raw data; each defect of a plot becomes one <see cref="DefectItem"/>.
	/// </summary>
	public class DefectProvider : RawDataAssetProvider<DefectItem>
	{
		public DefectProvider(IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService, IMeasurementService measurementService, IRawDataService rawDataService)
			: base(inspectionPlanLookupService, dataBindingService, measurementService, rawDataService, new RawDataAssetTable<DefectItem>(), new RawDataAssetCache<DefectItem>())
		{
		}

		protected override IReadOnlyCollection<DefectItem> CreateAssetsFromRawData(PiWeb.Api.RawDataService.Rest.RawData data, GroupedMeasurement measurement)
		{
			(Guid? characteristicUuid, Guid? measurementUuid) uuids = RawDataAssetProviderHelper.GetUuids(data.Target);

			// Files of other plot types give no plot and so no defects.
			if (!(PiWeb.Formplot.FileFormat.Formplot.ReadFrom(new MemoryStream(data.Data), FormplotTypes.Defect) is DefectPlot plot))
			{
				return new DefectItem[0];
			}

			// The measurement from the target takes priority; CreateItems turns any UUID that is
			// still missing into Guid.Empty.
			return CreateItems(plot, uuids.characteristicUuid, uuids.measurementUuid ?? measurement?.UUID);
		}

		/// <summary>
		/// Cached items are tagged again when the same file is reached through another target.
		/// </summary>
		protected override IEnumerable<DefectItem> UpdateCachedRawData(RawDataInformation information, GroupedMeasurement measurement, IEnumerable<DefectItem> assets)
		{
			(Guid? characteristicUuid, Guid? measurementUuid) uuids = RawDataAssetProviderHelper.GetUuids(information.Target);
			Guid characteristicUuid = uuids.characteristicUuid ?? Guid.Empty;
			Guid measurementUuid = uuids.measurementUuid ?? measurement?.UUID ?? Guid.Empty;

			// Items whose tags already match are returned unchanged; the others are rebuilt and
			// share the same plot and defect objects.
			return assets.Select(item => item.CharacteristicUuid == characteristicUuid && item.MeasurementUuid == measurementUuid
											 ? item
											 : new DefectItem(item.Plot, item.Defect, characteristicUuid, measurementUuid));
		}

		/// <summary>
		/// Inside a defect table, an element sees only the defects of its row.
		/// </summary>
		protected override IReadOnlyList<DefectItem> GetAssetListInternal(Element element, IRawDataAssetConsumer<DefectItem> consumer)
		{
			if (QdbDataProviderHelper.GetParentElementOfType<IDefectIndexFilterElement>(element) is IDefectIndexFilterElement filterElement)
			{
				var defects = filterElement.Defects;
				var list = new List<DefectItem>();
				// A filter element without defects gives an empty list, and the base provider is
				// not asked for assets.
				if (defects == null)
				{
					return list;
				}

				var filter = filterElement.GetDefectIndexFilter(element);
				if (filter == null)
				{
					// A null filter means the element sees every defect of the parent.
					list.AddRange(defects);
				}
				else
				{
					// Indices outside the list are dropped and duplicates are kept: with 3
					// defects, the filter [2, 5, -1, 2] gives defects[2] twice.
					list.AddRange(filter.Where(index => index >= 0 && index < defects.Count).Select(index => defects[index]));
				}

				return list;
			}

			return base.GetAssetListInternal(element, consumer);
		}

		private static IReadOnlyCollection<DefectItem> CreateItems(DefectPlot plot, Guid? characteristicUuid, Guid? measurementUuid)
		{
			return plot.Points
					   .Select(defect => new DefectItem(plot, defect, characteristicUuid ?? Guid.Empty, measurementUuid ?? Guid.Empty))
					   .ToArray();
		}
	}
}

/*
 * Builds the tooltip for one plotted data item. Value and Measurement are read from the data item
 * on every access, not stored. The measurement heading comes from the data bundle's name when the
 * bundle groups by measurement and the measurements are not grouped by order. Otherwise the
 * measurement's own name is used, and if there is no measurement no heading is added. After the
 * heading come the plot-data characteristic group and the shared value entries from
 * MeasurementValueTooltipFactory.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	/// <summary>Provides tooltips for plot data measurement values.</summary>
	public class PlotDataMeasurementValueTooltipProvider : IMeasurementValueTooltipProvider
	{
		readonly PlotData.PlotData _PlotData;
		readonly Element.Element _Element;
		readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		readonly IMeasurementService _MeasurementService;
		readonly ToleranceLimitsConfiguration _LimitsConfiguration;
		readonly IMeasurementDataItem _DataItem;

		/// <summary>Initialise the plot data measurement value tooltip provider.</summary>
		public PlotDataMeasurementValueTooltipProvider(PlotData.PlotData plotData, Element.Element element, IInspectionPlanLookupService inspectionPlanLookupService, IMeasurementService measurementService, ToleranceLimitsConfiguration limitsConfiguration, IMeasurementDataItem dataItem)
		{
			_PlotData = plotData ?? throw new ArgumentNullException(nameof(plotData));
			_Element = element;
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			// Null limits fall back to the default configuration, as in
			// MeasurementValueTooltipProvider.
			_LimitsConfiguration = limitsConfiguration ?? ToleranceLimitsConfiguration.Default;
			_DataItem = dataItem;
		}

		/// <inheritdoc />
		public IEnumerable<ITooltipEntry> CreateTooltipEntries()
		{
			var tooltipEntries = new List<ITooltipEntry>();
			// Any one of these missing yields an empty tooltip, even when a value exists.
			if (_DataItem == null || _PlotData.Characteristics == null || _InspectionPlanLookupService.Configuration == null)
			{
				return tooltipEntries;
			}

			var isOrderGroup = false;

			// When the service returns null, isOrderGroup stays false and only the bundle check
			// decides the heading.
			var measurements = _MeasurementService.GetAllMeasurements(_Element);
			if (measurements != null)
			{
				isOrderGroup = measurements.GroupingType == Qdb.MeasurementService.GroupingType.Order;
			}

			// Example: a bundle grouped by measurement under non-order grouping shows the
			// interpreted long bundle name. The same bundle under order grouping falls through to
			// the measurement's own name.
			if (_DataItem.Bundle != null && _DataItem.Bundle.GroupingType == DataGroupingType.Measurement && !isOrderGroup)
			{
				var name = DataBundleNameHelper.DataBundleNameInterpreter(_MeasurementService, _InspectionPlanLookupService.Configuration, _PlotData, _DataItem.Bundle, XAxisTextAppearance.LongText);
				// The aggregated label is chosen from the plot data's aggregation setting, not
				// from the data item.
				tooltipEntries.Add(MeasurementValueTooltipFactory.CreateMeasurementLine(_PlotData.AggregationMeasurementsSettings.IsActive, name));
			}
			else if (Measurement != null)
			{
				tooltipEntries.Add(MeasurementValueTooltipFactory.CreateMeasurementLine(_PlotData.AggregationMeasurementsSettings.IsActive, Measurement.Name));
			}

			var characteristicTooltipProvider = new PlotDataCharacteristicTooltipProvider(_Element, _InspectionPlanLookupService, _PlotData);
			// Uses the plot-data characteristic provider, so the group shows the short
			// characteristic name and is skipped when there is no value.
			tooltipEntries.AddIfNotNull(characteristicTooltipProvider.CreateCharacteristicGroup(Value?.Characteristic));

			// The same factory entries as the non-plot provider are used. Here an empty result is
			// impossible, because the data item was checked above and the factory only returns
			// empty when both measurement and value are null.
			var valueEntries = MeasurementValueTooltipFactory.CreateValueEntries(_Element, _InspectionPlanLookupService, _LimitsConfiguration, Measurement, Value);
			tooltipEntries.AddRange(valueEntries);

			return tooltipEntries;
		}

		/// <inheritdoc />
		public MeasurementValue Value => _DataItem?.MeasurementValue;

		/// <inheritdoc />
		public GroupedMeasurement Measurement => _DataItem?.Measurement;
	}
}

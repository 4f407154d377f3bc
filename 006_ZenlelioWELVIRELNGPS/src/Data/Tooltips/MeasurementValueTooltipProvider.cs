/*
 * Builds the tooltip for a single measurement value from a measurement/value pair fixed at
 * construction. The output is a measurement name line, a characteristic group from
 * CharacteristicTooltipProvider, and then the entries from MeasurementValueTooltipFactory. The
 * lookup and data binding services are required, while the element may be null.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	/// <summary>Provides tooltips for measurement values.</summary>
	public class MeasurementValueTooltipProvider : IMeasurementValueTooltipProvider
	{
		readonly Element.Element _Element;
		readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		readonly IDataBindingService _DataBindingService;
		readonly ToleranceLimitsConfiguration _LimitsConfiguration;

		/// <summary>Initialise the measurement value tooltip provider.</summary>
		public MeasurementValueTooltipProvider(Element.Element element, IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService, ToleranceLimitsConfiguration limitsConfiguration, GroupedMeasurement measurement, MeasurementValue value)
		{
			_Element = element;
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			// A null limits configuration is replaced with the default, so the factory never
			// receives null limits.
			_LimitsConfiguration = limitsConfiguration ?? ToleranceLimitsConfiguration.Default;
			Measurement = measurement;
			Value = value;
		}

		/// <inheritdoc />
		public IEnumerable<ITooltipEntry> CreateTooltipEntries()
		{
			var tooltipEntries = new List<ITooltipEntry>();
			// Because && binds tighter than ||, this returns empty either when both measurement
			// and value are null or when the lookup service has no configuration.
			if (Measurement == null && Value == null || _InspectionPlanLookupService.Configuration == null)
			{
				return tooltipEntries;
			}

			// Always uses the non-aggregated label. With a null measurement the name passed is
			// null.
			tooltipEntries.Add(MeasurementValueTooltipFactory.CreateMeasurementLine(false, Measurement?.Name));

			var characteristicTooltipProvider = new CharacteristicTooltipProvider(_Element, _InspectionPlanLookupService, _DataBindingService);
			// The characteristic group is omitted when the provider returns null, for example when
			// there is no value.
			tooltipEntries.AddIfNotNull(characteristicTooltipProvider.CreateCharacteristicGroup(Value?.Characteristic));

			var valueEntries = MeasurementValueTooltipFactory.CreateValueEntries(_Element, _InspectionPlanLookupService, _LimitsConfiguration, Measurement, Value);
			tooltipEntries.AddRange(valueEntries);

			return tooltipEntries;
		}

		/// <inheritdoc />
		public MeasurementValue Value { get; }

		/// <inheritdoc />
		public GroupedMeasurement Measurement { get; }
	}
}

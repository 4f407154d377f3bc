using System;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData
{
	/// <summary>
	/// One plotted value: a measurement value with the measurement it belongs to, and its nominal
	/// value, tolerance, tolerance usage and status read from its characteristic. The limits are
	/// read once, when the item is made, with the tolerance limit configuration of that time.
	/// </summary>
	public class MeasurementDataItem : IMeasurementDataItem
	{
		#region members

		private readonly ISettingsService _SettingsService;
		private readonly Lazy<PageStatusFlag> _PageStatus;

		#endregion

		#region constructors

		public MeasurementDataItem(IInspectionPlanService inspectionPlanService, ISettingsService settingsService, GroupedMeasurement measurement, MeasurementValue measurementValue, bool isAggregatedValue)
		{
			if (inspectionPlanService == null) throw new ArgumentNullException(nameof(inspectionPlanService));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			Measurement = measurement ?? throw new ArgumentNullException(nameof(measurement));
			MeasurementValue = measurementValue ?? throw new ArgumentNullException(nameof(measurementValue));
			IsAggregatedValue = isAggregatedValue;

			var characteristic = measurementValue.Characteristic;
			Value = measurementValue.Value;
			Nominal = characteristic?.GetNominal();
			Tolerance = characteristic?.GetTolerances() ?? Tolerance.Unbounded;
			ToleranceUsage = characteristic?.GetLimitUsage(Value, WellKnownToleranceLimits.Tolerance, settingsService.ToleranceLimitsConfiguration);

			// The status needs the catalogs (for attribute characteristics) and is only asked for
			// by a few plots, so it is found on first use. An aggregated value takes the worst
			// status of the values it stands for.
			_PageStatus = new Lazy<PageStatusFlag>(() => IsAggregatedValue
				? MeasurementValue.GetAggregatedStatusColor()
				: PageStatusHelper.GetStatusColor(MeasurementValue.Characteristic, inspectionPlanService.Catalogs, _SettingsService.ToleranceLimitsConfiguration, Value));
		}

		#endregion

		#region properties

		/// <summary>The value plotted; null when the characteristic was not measured.</summary>
		public double? Value { get; }

		public MeasurementValue MeasurementValue { get; }

		public GroupedMeasurement Measurement { get; }

		/// <summary>The bundle that holds the item; set when it is added to one.</summary>
		public DataBundle Bundle { get; internal set; }

		public double? Nominal { get; }

		public Tolerance Tolerance { get; }

		public double? ToleranceUsage { get; }

		public bool IsAggregatedValue { get; }

		public Category MeasurementValueCategory { get; set; }

		public PageStatusFlag PageStatus => _PageStatus.Value;

		#endregion

		#region methods

		/// <summary>
		/// The given limits of the characteristic, as the current tolerance limit configuration
		/// defines them.
		/// </summary>
		public Tolerance GetLimits(WellKnownToleranceLimits limits)
		{
			var characteristic = MeasurementValue.Characteristic;
			if (characteristic == null)
				return Tolerance.Unbounded;

			var limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(characteristic));
			return limitProvider.GetLimit(limits, _SettingsService.ToleranceLimitsConfiguration);
		}

		public override string ToString()
		{
			return $"{Measurement} {MeasurementValue.Characteristic}: {Value}";
		}

		#endregion
	}
}

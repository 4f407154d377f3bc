/*
 * Publishes measurement statistics as named expression variables: counts and percentages of
 * measured values by status, by limit violation, by tolerance usage and by tolerance exceedance,
 * plus a measurement count and a first-pass quota. Every value-count variable, the eight
 * hand-built legacy variables included, runs through GetValuesSystemVar. That method walks the
 * context's inspection plan entities across all measurement views, counts each measurement once
 * per entity, and sums what a per-value classifier delegate returns. Each percentage variable
 * calls its count twin and the unfiltered Values count with the same index and divides the two.
 * Settings supply the tolerance-limit configuration, and the instance resolver pulls the
 * measurement data out of the calling context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Common;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
	[ReportingCategory(EnumReportingSystemVarCategory.DataProvider)]
	[ReportingSubCategory(EnumReportingSystemVarSubCategory.Statistic)]
	[TextsFromResource]
	public class MeasurementStatisticSystemVars
	{
		/// <summary>
		/// The SysVarName attributes below repeat these names as literals instead of using these
		/// constants, so renaming a variable means changing both places.
		/// </summary>
		private const string SysVarMeasurementCount = "Qdb.MeasurementCount";

		private const string SysVarTotalMeasurementCount = "Qdb.TotalMeasurementCount";

		private const string SysVarMeasurementValues = "Qdb.Measurement.Values";

		private const string SysVarMeasurementValuesOk = "Qdb.Measurement.ValuesOk";

		private const string SysVarMeasurementValuesOkPercent = "Qdb.Measurement.ValuesOkPercent";

		private const string SysVarMeasurementValuesWarn = "Qdb.Measurement.ValuesWarn";

		private const string SysVarMeasurementValuesWarnPercent = "Qdb.Measurement.ValuesWarnPercent";

		private const string SysVarMeasurementValuesError = "Qdb.Measurement.ValuesError";

		private const string SysVarMeasurementValuesErrorPercent = "Qdb.Measurement.ValuesErrorPercent";

		private const string SysVarMeasurementValuesOutOfLimit = "Qdb.Measurement.ValuesOutOfLimit";

		private const string SysVarMeasurementValuesOutOfLimitPercent = "Qdb.Measurement.ValuesOutOfLimitPercent";

		private const string SysVarMeasurementValuesToleranceUsage = "Qdb.Measurement.ValuesToleranceUsage";

		private const string SysVarMeasurementValuesToleranceUsagePercent = "Qdb.Measurement.ValuesToleranceUsagePercent";

		private const string SysVarMeasurementValuesToleranceExceedance = "Qdb.Measurement.ValuesToleranceExceedance";

		private const string SysVarMeasurementValuesToleranceExceedancePercent = "Qdb.Measurement.ValuesToleranceExceedancePercent";

		private const string SysVarFirstPassQuota = "Qdb.FirstPassQuota";

		private readonly IInspectionPlanService _InspectionPlanService;

		/// <summary>
		/// Supplies ToleranceLimitsConfiguration, which is read during each evaluation rather than
		/// stored at construction time.
		/// </summary>
		private readonly ISettingsService _SettingsService;

		private readonly ISearchCriteriaManager _SearchCriteriaManager;

		/// <summary>
		/// Handed to CallingContextHelper so it can pull the measurement data attached to a calling
		/// context.
		/// </summary>
		private readonly IInstanceResolver _InstanceResolver;

		public MeasurementStatisticSystemVars(IInspectionPlanService inspectionPlanService, ISettingsService settingsService, ISearchCriteriaManager searchCriteriaManager, IInstanceResolver instanceResolver)
		{
			// Each dependency is checked once here, so the methods below use the fields without
			// null checks. A null argument throws ArgumentNullException naming the parameter.
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException("inspectionPlanService");
			_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException("searchCriteriaManager");
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException("instanceResolver");
		}

		[OrderPriority(5000)]
		[SysVarName("Qdb.MeasurementCount")]
		[ReportHint(SystemVarMeasurementDataType.Measurements)]
		public object GroupedMeasurementCount(CallingContext context)
		{
			// Measurement data attached to the context takes precedence, and its collection Count
			// is reported.
			MeasurementDataUserData measurementDataUserData = CallingContextHelper.ExtractMeasurementDataUserData(_InstanceResolver, context);
			if (measurementDataUserData?.MeasurementData != null)
			{
				return measurementDataUserData.MeasurementData.Count;
			}
			// Without measurement data, the count falls back to the last measurements of the
			// search criteria resolved for the element's page. A null at any step of that chain
			// yields 0.
			var element = CallingContextHelper.ExtractElement(context);
			if (element?.Page != null)
			{
				return _SearchCriteriaManager.GetResultingSearchCriteria(SearchCriteriaSelector.Create(element.Page, element))?.LastMeasurements?.Count ?? 0;
			}
			return 0;
		}

		[OrderPriority(5000)]
		[SysVarName("Qdb.TotalMeasurementCount")]
		[ReportHint(SystemVarMeasurementDataType.Measurements)]
		public object TotalMeasurementCount(CallingContext context)
		{
			// Reads MeasurementCount of the attached data, not the collection Count that
			// GroupedMeasurementCount uses, and has no search-criteria fallback. Missing data
			// gives 0.
			return CallingContextHelper.ExtractMeasurementDataUserData(_InstanceResolver, context)?.MeasurementData?.MeasurementCount ?? 0;
		}

		[OrderPriority(4000)]
		[SysVarName("Qdb.Measurement.Values")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		public object Values(CallingContext context)
		{
			// Passes null rather than the declared default of -1. GetValuesSystemVar forwards
			// either value unchanged to CallingContextHelper.
			return Values(context, null);
		}

		[OrderPriority(4000)]
		[SysVarName("Qdb.Measurement.Values")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[DefaultOverload]
		public object Values(CallingContext context, [DefValue(-1)] int? measurementIndex)
		{
			// With no filter, GetValuesSystemVar counts each distinct measurement per entity whose
			// value is present. It returns 0 rather than null when nothing is found, but still
			// returns null when there is no data or no entity.
			return GetValuesSystemVar(context, measurementIndex);
		}

		[OrderPriority(4000)]
		[SysVarName("Qdb.Measurement.ValuesOk")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		public object ValuesOk(CallingContext context)
		{
			return ValuesOk(context, null);
		}

		[OrderPriority(4000)]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[DefaultOverload]
		[SysVarName("Qdb.Measurement.ValuesOk")]
		public object ValuesOk(CallingContext context, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			// For plain values, a value adds 1 when PageStatusHelper rates it Ok against the
			// catalogs and the tolerance configuration. For aggregated data, the value adds its
			// aggregated OK count instead, so a single value can add more than 1.
			return GetValuesSystemVar(context, measurementIndex, (MeasurementValue value, bool isAggregatedValue) => (!isAggregatedValue) ? ((PageStatusHelper.GetStatusColor(value.Characteristic, _InspectionPlanService.Catalogs, _SettingsService.ToleranceLimitsConfiguration, value.Value) == PageStatusFlag.Ok) ? 1 : 0) : MeasurementAggregationHelper.GetAggregatedOKCount(value));
		}

		[OrderPriority(4000)]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesOkPercent")]
		public object ValuesOkPercent(CallingContext context)
		{
			return ValuesOkPercent(context, null);
		}

		[SysVarName("Qdb.Measurement.ValuesOkPercent")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[OrderPriority(4000)]
		public object ValuesOkPercent(CallingContext context, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			// Both counts use the same index, so they come from the same measurement selection,
			// and each call walks the data again. Example: 3 Ok out of 12 values gives 25.0. Zero
			// values gives 0.0 instead of dividing. A null from either count gives null.
			int? num = ValuesOk(context, measurementIndex) as int?;
			int? num2 = Values(context, measurementIndex) as int?;
			if (!num.HasValue || !num2.HasValue)
			{
				return null;
			}
			return (num2.Value > 0) ? (((double)num.Value / (double)num2.Value) * 100.0) : 0.0;
		}

		[OrderPriority(4000)]
		[SysVarName("Qdb.Measurement.ValuesWarn")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		public object ValuesWarn(CallingContext context)
		{
			return ValuesWarn(context, null);
		}

		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesWarn")]
		[OrderPriority(4000)]
		public object ValuesWarn(CallingContext context, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			// Same pattern as ValuesOk, but matches the Warning status, and aggregated data adds
			// GetAggregatedOOWCount.
			return GetValuesSystemVar(context, measurementIndex, (MeasurementValue value, bool isAggregatedValue) => (!isAggregatedValue) ? ((PageStatusHelper.GetStatusColor(value.Characteristic, _InspectionPlanService.Catalogs, _SettingsService.ToleranceLimitsConfiguration, value.Value) == PageStatusFlag.Warning) ? 1 : 0) : MeasurementAggregationHelper.GetAggregatedOOWCount(value));
		}

		[OrderPriority(4000)]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesWarnPercent")]
		public object ValuesWarnPercent(CallingContext context)
		{
			return ValuesWarnPercent(context, null);
		}

		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesWarnPercent")]
		[OrderPriority(4000)]
		public object ValuesWarnPercent(CallingContext context, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			// Warning share of all valued measurements. Example: 2 out of 8 gives 25.0.
			int? num = ValuesWarn(context, measurementIndex) as int?;
			int? num2 = Values(context, measurementIndex) as int?;
			if (!num.HasValue || !num2.HasValue)
			{
				return null;
			}
			return (num2.Value > 0) ? (((double)num.Value / (double)num2.Value) * 100.0) : 0.0;
		}

		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesError")]
		[OrderPriority(4000)]
		public object ValuesError(CallingContext context)
		{
			return ValuesError(context, null);
		}

		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[OrderPriority(4000)]
		[SysVarName("Qdb.Measurement.ValuesError")]
		public object ValuesError(CallingContext context, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			// Same pattern as ValuesOk, but matches the Error status, and aggregated data adds
			// GetAggregatedOOTCount.
			return GetValuesSystemVar(context, measurementIndex, (MeasurementValue value, bool isAggregatedValue) => (!isAggregatedValue) ? ((PageStatusHelper.GetStatusColor(value.Characteristic, _InspectionPlanService.Catalogs, _SettingsService.ToleranceLimitsConfiguration, value.Value) == PageStatusFlag.Error) ? 1 : 0) : MeasurementAggregationHelper.GetAggregatedOOTCount(value));
		}

		[SysVarName("Qdb.Measurement.ValuesErrorPercent")]
		[OrderPriority(4000)]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		public object ValuesErrorPercent(CallingContext context)
		{
			return ValuesErrorPercent(context, null);
		}

		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesErrorPercent")]
		[OrderPriority(4000)]
		public object ValuesErrorPercent(CallingContext context, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			// Error share of all valued measurements. Example: 1 out of 20 gives 5.0.
			int? num = ValuesError(context, measurementIndex) as int?;
			int? num2 = Values(context, measurementIndex) as int?;
			if (!num.HasValue || !num2.HasValue)
			{
				return null;
			}
			return (num2.Value > 0) ? (((double)num.Value / (double)num2.Value) * 100.0) : 0.0;
		}

		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[ExamplesMethod("GetOutOfLimitsSystemVarSamples", null)]
		[OrderPriority(3000)]
		[DescriptionMethod("CreateOutOfLimitDescription")]
		[SysVarName("Qdb.Measurement.ValuesOutOfLimit")]
		public object ValuesOutOfLimit(CallingContext context, [DefValue("ToleranceLimits")] string limitType)
		{
			// The default limit type is the text ToleranceLimits, which is parsed later, once per
			// value, against WellKnownToleranceLimits.
			return ValuesOutOfLimit(context, limitType, null);
		}

		[SysVarName("Qdb.Measurement.ValuesOutOfLimit")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[OrderPriority(3000)]
		[DescriptionMethod("CreateOutOfLimitDescription")]
		[ExamplesMethod("GetOutOfLimitsSystemVarSamples", null)]
		public object ValuesOutOfLimit(CallingContext context, [DefValue("ToleranceLimits")] string limitType, [ResourceBaseName("Values")] [DefValue(-1)] int? measurementIndex)
		{
			return GetValuesSystemVar(context, measurementIndex, delegate(MeasurementValue value, bool isAggregatedValue)
			{
				// Aggregated data and missing values always add 0 here. ValuesOk, by contrast, has
				// an aggregated path.
				if (isAggregatedValue || !value.Value.HasValue)
				{
					return 0;
				}
				int result = 0;
				// The limit type is parsed for each value, case-sensitively, and numeric text is
				// accepted too. An unknown name makes every value add 0, so the result is 0, not
				// null, whenever values exist.
				if (!Enum.TryParse<WellKnownToleranceLimits>(limitType, out var parsedLimitType))
				{
					return result;
				}
				ToleranceLimitsConfiguration toleranceLimitsConfiguration = _SettingsService.ToleranceLimitsConfiguration;
				// The limit comes from the characteristic's own attributes through LimitProvider,
				// combined with the configured definition for the parsed limit type.
				LimitProvider limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(value.Characteristic));
				Tolerance limit = limitProvider.GetLimit(parsedLimitType, toleranceLimitsConfiguration);
				result = (LimitAlgorithms.ValueIsOutOfLimit(value.Value.Value, limit) ? 1 : 0);
				return result;
			});
		}

		[OrderPriority(3000)]
		[SysVarName("Qdb.Measurement.ValuesOutOfLimitPercent")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[DescriptionMethod("CreateOutOfLimitDescription")]
		[ExamplesMethod("GetOutOfLimitsSystemVarSamples", null)]
		public object ValuesOutOfLimitPercent(CallingContext context, [ResourceBaseName("ValuesOutOfLimit")] [DefValue("ToleranceLimits")] string limitType)
		{
			return ValuesOutOfLimitPercent(context, limitType, null);
		}

		[OrderPriority(3000)]
		[SysVarName("Qdb.Measurement.ValuesOutOfLimitPercent")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[ExamplesMethod("GetOutOfLimitsSystemVarSamples", null)]
		[DescriptionMethod("CreateOutOfLimitDescription")]
		public object ValuesOutOfLimitPercent(CallingContext context, [ResourceBaseName("ValuesOutOfLimit")] [DefValue("ToleranceLimits")] string limitType, [ResourceBaseName("Values")] [DefValue(-1)] int? measurementIndex)
		{
			// Share of values outside the chosen limit. Example: limit type WarningLimit with 4 of
			// 16 outside gives 25.0.
			int? num = ValuesOutOfLimit(context, limitType, measurementIndex) as int?;
			int? num2 = Values(context, measurementIndex) as int?;
			if (!num.HasValue || !num2.HasValue)
			{
				return null;
			}
			return (num2.Value > 0) ? (((double)num.Value / (double)num2.Value) * 100.0) : 0.0;
		}

		[DoNotGenerateSystemVariable]
		public string CreateOutOfLimitDescription(FreeCallContext context, object[] arguments)
		{
			// The arguments are the call's parameter values. A null or empty array gives an empty
			// description.
			if (arguments == null || EnumerableExtensions.IsEmpty(arguments))
			{
				return "";
			}
			// Only the first argument, the limit type, is used. Its configured display name fills
			// the resource text. The resource key follows the current variable's name, so both
			// ValuesOutOfLimit variants share this method.
			if (Enum.TryParse<WellKnownToleranceLimits>(arguments[0].ToString(), out var parsedResult))
			{
				return ResourceHelper.Format<MeasurementStatisticSystemVars>((context.CurrentSystemVar.Name == "Qdb.Measurement.ValuesOutOfLimit") ? "ValuesOutOfLimit" : "ValuesOutOfLimitPercent", _SettingsService.ToleranceLimitsConfiguration[parsedResult].Name);
			}
			return "";
		}

		[SysVarName("Qdb.Measurement.ValuesToleranceUsage")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[OrderPriority(2000)]
		public object ValuesToleranceUsage(CallingContext context, [DefValue(75.0)] double? toleranceUsage)
		{
			// The default threshold of 75.0 is a percentage of tolerance usage.
			return ValuesToleranceUsage(context, toleranceUsage, null);
		}

		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesToleranceUsage")]
		[OrderPriority(2000)]
		public object ValuesToleranceUsage(CallingContext context, [DefValue(75.0)] double? toleranceUsage, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			return GetValuesSystemVar(context, measurementIndex, delegate(MeasurementValue value, bool isAggregatedValue)
			{
				if (isAggregatedValue || !value.Value.HasValue)
				{
					return 0;
				}
				bool flag = false;
				// Usage is measured against the ToleranceLimits entry only, whatever limit types
				// are configured.
				double? limitUsage = value.Characteristic.GetLimitUsage(value.Value, WellKnownToleranceLimits.ToleranceLimits, _SettingsService.ToleranceLimitsConfiguration);
				if (limitUsage.HasValue && toleranceUsage.HasValue)
				{
					// The sign of the usage is dropped, the usage is scaled by 100, and the result
					// must be strictly greater than the threshold. Example: usage 0.8 becomes 80 >
					// 75 and counts, while -0.75 becomes 75 and does not. A null threshold or a
					// missing usage adds 0.
					flag = Math.Abs(limitUsage.Value) * 100.0 > toleranceUsage.Value;
				}
				if (!flag)
				{
					return 0;
				}
				return 1;
			});
		}

		[OrderPriority(2000)]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesToleranceUsagePercent")]
		public object ValuesToleranceUsagePercent(CallingContext context, [ResourceBaseName("ValuesToleranceUsage")] [DefValue(75.0)] double? toleranceUsage)
		{
			return ValuesToleranceUsagePercent(context, toleranceUsage, null);
		}

		[SysVarName("Qdb.Measurement.ValuesToleranceUsagePercent")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[OrderPriority(2000)]
		public object ValuesToleranceUsagePercent(CallingContext context, [ResourceBaseName("ValuesToleranceUsage")] [DefValue(75.0)] double? toleranceUsage, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			// Share of values over the usage threshold. Example: 6 of 24 gives 25.0.
			int? num = ValuesToleranceUsage(context, toleranceUsage, measurementIndex) as int?;
			int? num2 = Values(context, measurementIndex) as int?;
			if (!num.HasValue || !num2.HasValue)
			{
				return null;
			}
			return (num2.Value > 0) ? (((double)num.Value / (double)num2.Value) * 100.0) : 0.0;
		}

		[OrderPriority(2000)]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesToleranceExceedance")]
		public object ValuesToleranceExceedance(CallingContext context, [DefValue(0.5)] double? toleranceExceedance)
		{
			// The default exceedance of 0.5 is added directly to the tolerance values.
			return ValuesToleranceExceedance(context, toleranceExceedance, null);
		}

		[SysVarName("Qdb.Measurement.ValuesToleranceExceedance")]
		[OrderPriority(2000)]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		public object ValuesToleranceExceedance(CallingContext context, [DefValue(0.5)] double? toleranceExceedance, [DefValue(-1)] [ResourceBaseName("Values")] int? measurementIndex)
		{
			return GetValuesSystemVar(context, measurementIndex, delegate(MeasurementValue value, bool isAggregatedValue)
			{
				if (isAggregatedValue || !value.Value.HasValue)
				{
					return 0;
				}
				bool flag = false;
				if (toleranceExceedance.HasValue)
				{
					// Uses the characteristic's plain tolerances, not a configured limit type.
					Tolerance tolerances = value.Characteristic.GetTolerances();
					flag = LimitAlgorithms.ValueIsOutOfLimit(value.Value.Value, tolerances);
					if (flag)
					{
						// A value counts only if it is outside the tolerance and also outside the
						// tolerance widened by the exceedance on each side that has a limit. A
						// side without a limit stays open. Example: tolerance -0.1..0.1 with
						// exceedance 0.5 widens to -0.6..0.6, so 0.7 counts and 0.3 does not.
						flag = LimitAlgorithms.ValueIsOutOfLimit(value.Value.Value, new Tolerance((tolerances.LowerTol.HasValue ? new double?(tolerances.LowerTol.Value - toleranceExceedance.Value) : ((double?)null)), (tolerances.UpperTol.HasValue ? new double?(tolerances.UpperTol.Value + toleranceExceedance.Value) : ((double?)null))));
					}
				}
				if (!flag)
				{
					return 0;
				}
				return 1;
			});
		}

		[OrderPriority(2000)]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[SysVarName("Qdb.Measurement.ValuesToleranceExceedancePercent")]
		public object ValuesToleranceExceedancePercent(CallingContext context, [ResourceBaseName("ValuesToleranceExceedance")] [DefValue(0.5)] double? toleranceExceedance)
		{
			return ValuesToleranceExceedancePercent(context, toleranceExceedance, null);
		}

		[OrderPriority(2000)]
		[SysVarName("Qdb.Measurement.ValuesToleranceExceedancePercent")]
		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		public object ValuesToleranceExceedancePercent(CallingContext context, [DefValue(0.5)] [ResourceBaseName("ValuesToleranceExceedance")] double? toleranceExceedance, [ResourceBaseName("Values")] [DefValue(-1)] int? measurementIndex)
		{
			// Share of values beyond the widened tolerance. Example: 2 of 40 gives 5.0.
			int? num = ValuesToleranceExceedance(context, toleranceExceedance, measurementIndex) as int?;
			int? num2 = Values(context, measurementIndex) as int?;
			if (!num.HasValue || !num2.HasValue)
			{
				return null;
			}
			return (num2.Value > 0) ? (((double)num.Value / (double)num2.Value) * 100.0) : 0.0;
		}

		/// <summary>
		/// Sums the filter's result over the values of the selected entities across all measurement
		/// views. The filter gets the collection-wide HasAggregatedMeasurements flag as its second
		/// argument. Without a filter, each present value counts 1.
		/// </summary>
		private int? GetValuesSystemVar(CallingContext context, int? measurementIndex, Func<MeasurementValue, bool, int> filter = null)
		{
			// The index goes to CallingContextHelper to narrow the data. Missing user data or an
			// empty entity list returns null before any counting.
			MeasurementDataUserData measurementDataUserData = CallingContextHelper.ExtractMeasurementDataUserData(_InstanceResolver, context, measurementIndex);
			if (measurementDataUserData == null)
			{
				return null;
			}
			IList<IInspectionPlanEntity> entities = measurementDataUserData.Entities;
			if (EnumerableExtensions.IsEmpty(entities))
			{
				return null;
			}
			int? result = null;
			try
			{
				// For each entity Uuid, this holds the measurements already seen, so a measurement
				// that appears in several views is counted once for that entity. The same
				// measurement still counts once for each entity. Example: 2 characteristics with 3
				// valued measurements each give 6.
				Dictionary<Guid, HashSet<Guid>> dictionary = new Dictionary<Guid, HashSet<Guid>>();
				IMeasurementViewCollection measurementData = measurementDataUserData.MeasurementData;
				// The store of the first non-null view is used to look up measurements from every
				// view. Without a store, the result is null.
				IMeasurementStore measurementStore = measurementData?.FilterNull().FirstOrDefault()?.MeasurementStore;
				if (measurementStore == null)
				{
					return null;
				}
				// Stays null until the first unseen value. With a filter, an empty selection
				// therefore returns null, while the unfiltered count is set to 0 at the end.
				int? num = null;
				foreach (IInspectionPlanEntity item in entities)
				{
					if (!dictionary.ContainsKey(item.Uuid))
					{
						dictionary[item.Uuid] = new HashSet<Guid>();
					}
					IEnumerable<IEnumerable<MeasurementValue>> enumerable = from v in measurementData.FilterNull()
						select v[item.Uuid];
					foreach (MeasurementValue item2 in enumerable.SelectMany((IEnumerable<MeasurementValue> v) => v))
					{
						if (dictionary[item.Uuid].Contains(item2.MeasurementUuid))
						{
							continue;
						}
						dictionary[item.Uuid].Add(item2.MeasurementUuid);
						if (!num.HasValue)
						{
							num = 0;
						}
						if (filter != null)
						{
							// With a filter, a value whose measurement is missing from the store
							// adds nothing. It is still marked as seen, and it still turns num
							// into 0.
							if (measurementStore[item2.MeasurementUuid] != null)
							{
								int? num2 = num;
								int num3 = filter(item2, measurementData.HasAggregatedMeasurements);
								// num is already non-null at this point, so this simply adds the
								// filter's result.
								num = ((!num2.HasValue) ? ((int?)null) : new int?(num2.GetValueOrDefault() + num3));
							}
						}
						else if (item2.Value.HasValue)
						{
							// Unfiltered, only values that hold a number add 1. Empty values are
							// marked as seen but add nothing.
							int? num4 = num;
							num = ((!num4.HasValue) ? ((int?)null) : new int?(num4.GetValueOrDefault() + 1));
						}
					}
				}
				if (filter == null && !num.HasValue)
				{
					num = 0;
				}
				return num;
			}
			catch
			{
			}
			// Reached only after a caught exception, because result is never assigned, so any
			// failure while walking the data yields null.
			return result;
		}

		[DoNotGenerateSystemVariable]
		public SystemVarSampleValue[] GetOutOfLimitsSystemVarSamples(FreeCallContext context, int parameterIndex)
		{
			// Builds one sample per WellKnownToleranceLimits member, labeled with that limit's
			// configured name and described with the same resource text as
			// CreateOutOfLimitDescription.
			List<SystemVarSampleValue> list = new List<SystemVarSampleValue>();
			ToleranceLimitsConfiguration toleranceLimitsConfiguration = _SettingsService.ToleranceLimitsConfiguration;
			foreach (WellKnownToleranceLimits item in Enum.GetValues(typeof(WellKnownToleranceLimits)).Cast<WellKnownToleranceLimits>())
			{
				// Default parameter values are fetched again for each limit, then the first
				// parameter, the limit type, is set to the member's name.
				object[] defaultParameterValues = context.CurrentSystemVar.GetDefaultParameterValues();
				defaultParameterValues[0] = item.ToString();
				string localizedDescription = ResourceHelper.Format<MeasurementStatisticSystemVars>((context.CurrentSystemVar.Name == "Qdb.Measurement.ValuesOutOfLimit") ? "ValuesOutOfLimit" : "ValuesOutOfLimitPercent", toleranceLimitsConfiguration[item].Name);
				SystemVarOrderAttribute priority = SystemVarOrderAttribute.Priority3000;
				// Index -1 asks for whole call samples, and 0 asks for the quoted limit-type
				// literal alone. Any other index adds nothing and returns an empty array.
				if (parameterIndex != -1)
				{
					if (parameterIndex == 0)
					{
						list.Add(new SystemVarSampleValue("\"" + item.ToString() + "\"", toleranceLimitsConfiguration[item].Name, null, priority, localizedDescription));
					}
				}
				else
				{
					// GenerateCall renders the current variable with the patched parameters, so
					// the samples differ only in limit type.
					list.Add(new SystemVarSampleValue(SystemExpressionEngine.GenerateCall(context.CurrentSystemVar, defaultParameterValues), toleranceLimitsConfiguration[item].Name, null, priority, localizedDescription));
				}
			}
			return list.ToArray();
		}

		[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
		[OrderPriority(4000)]
		[SysVarName("Qdb.FirstPassQuota")]
		public object FirstPassQuota(CallingContext context)
		{
			MeasurementDataUserData measurementDataUserData = CallingContextHelper.ExtractMeasurementDataUserData(_InstanceResolver, context);
			if (measurementDataUserData == null)
			{
				return null;
			}
			// Entity Uuids go into a set so that IsFirstPassMeasurement can filter values by
			// lookup. No entities or no measurement data gives null.
			HashSet<Guid> entities = new HashSet<Guid>(from e in measurementDataUserData.Entities
				select e.Uuid);
			if (EnumerableExtensions.IsEmpty(entities))
			{
				return null;
			}
			if (measurementDataUserData.MeasurementData == null)
			{
				return null;
			}
			double? result = null;
			try
			{
				int measurementCount = measurementDataUserData.MeasurementData.MeasurementCount;
				// Aggregated data returns a boxed int 0, not a double, before any measurement is
				// inspected.
				if (measurementDataUserData.MeasurementData.HasAggregatedMeasurements)
				{
					return 0;
				}
				// Counts passing measurements across all non-null views and divides by
				// MeasurementCount of the whole collection. Example: 45 passing out of 50 gives
				// 90.0.
				int arg = measurementDataUserData.MeasurementData.FilterNull().Sum((IMeasurementView measurementView) => measurementView.Measurements.Count((GroupedMeasurement m) => IsFirstPassMeasurement(m, entities)));
				result = 100.0 * (double)arg / (double)measurementCount;
				return result;
			}
			catch
			{
			}
			// Reached only after a caught exception, giving null.
			return result;
		}

		private static bool IsFirstPassMeasurement(GroupedMeasurement measurement, ICollection<Guid> entities)
		{
			// A measurement passes when none of its values for the selected characteristics lies
			// strictly outside the characteristic's tolerances. Missing values, missing limits and
			// measurements with no selected values all pass. Example: with tolerance 1.0..2.0, a
			// value of 2.0 passes and 2.01 fails.
			return !measurement.Values.Where((MeasurementValue v) => entities.Contains(v.Characteristic.Uuid)).Any(delegate(MeasurementValue value)
			{
				if (!value.Value.HasValue)
				{
					return false;
				}
				Tolerance tolerances = value.Characteristic.GetTolerances();
				// A value below the lower limit fails at once. Otherwise it fails only when an
				// upper limit exists and the value is strictly above it.
				if (!tolerances.LowerTol.HasValue || !(value.Value.Value < tolerances.LowerTol.Value))
				{
					if (tolerances.UpperTol.HasValue)
					{
						return value.Value.Value > tolerances.UpperTol.Value;
					}
					return false;
				}
				return true;
			});
		}

		[DoNotGenerateSystemVariable]
		public (SystemVarCategory, ISystemVarCollection) GetLegacySystemVars()
		{
			// Builds eight variables by hand, each flagged IsLegacySystemVar. The four count
			// variables share one evaluator and the four percentage variables share another, and
			// each evaluator tells its variables apart by name.
			SystemVarCollection systemVarCollection = new SystemVarCollection
			{
				ParameterSystemVarBuilder.Build<int?>(new DataProviderSystemVar("ValuesAboveTolerance", ReportingSystemVarCategories.DataProvider, "ValuesAboveTolerance", SystemVarMeasurementDataType.MeasurementValues, null, null, null, null)
				{
					IsLegacySystemVar = true
				}, GetValuesBelowAboveToleranceSystemVar),
				ParameterSystemVarBuilder.Build<int?>(new DataProviderSystemVar("ValuesBelowTolerance", ReportingSystemVarCategories.DataProvider, "ValuesBelowTolerance", SystemVarMeasurementDataType.MeasurementValues, null, null, null, null)
				{
					IsLegacySystemVar = true
				}, GetValuesBelowAboveToleranceSystemVar),
				ParameterSystemVarBuilder.Build<int?>(new DataProviderSystemVar("ValuesAboveWarningLimit", ReportingSystemVarCategories.DataProvider, "ValuesAboveWarningLimit", SystemVarMeasurementDataType.MeasurementValues, null, null, null, null)
				{
					IsLegacySystemVar = true
				}, GetValuesBelowAboveToleranceSystemVar),
				ParameterSystemVarBuilder.Build<int?>(new DataProviderSystemVar("ValuesBelowWarningLimit", ReportingSystemVarCategories.DataProvider, "ValuesBelowWarningLimit", SystemVarMeasurementDataType.MeasurementValues, null, null, null, null)
				{
					IsLegacySystemVar = true
				}, GetValuesBelowAboveToleranceSystemVar),
				ParameterSystemVarBuilder.Build<double?>(new DataProviderSystemVar("PcAboveTolerance", ReportingSystemVarCategories.DataProvider, "PcAboveTolerance", SystemVarMeasurementDataType.MeasurementValues, null, null, null, null)
				{
					IsLegacySystemVar = true
				}, GetPercentBelowAboveToleranceSystemVar),
				ParameterSystemVarBuilder.Build<double?>(new DataProviderSystemVar("PcAboveWarningLimit", ReportingSystemVarCategories.DataProvider, "PcAboveWarningLimit", SystemVarMeasurementDataType.MeasurementValues, null, null, null, null)
				{
					IsLegacySystemVar = true
				}, GetPercentBelowAboveToleranceSystemVar),
				ParameterSystemVarBuilder.Build<double?>(new DataProviderSystemVar("PcBelowTolerance", ReportingSystemVarCategories.DataProvider, "PcBelowTolerance", SystemVarMeasurementDataType.MeasurementValues, null, null, null, null)
				{
					IsLegacySystemVar = true
				}, GetPercentBelowAboveToleranceSystemVar),
				ParameterSystemVarBuilder.Build<double?>(new DataProviderSystemVar("PcBelowWarningLimit", ReportingSystemVarCategories.DataProvider, "PcBelowWarningLimit", SystemVarMeasurementDataType.MeasurementValues, null, null, null, null)
				{
					IsLegacySystemVar = true
				}, GetPercentBelowAboveToleranceSystemVar)
			};
			// Paired with the statistic subcategory, the same one the class attribute names for
			// the generated variables.
			return (ReportingSystemVarSubCategories.Statistic, systemVarCollection);
		}

		[Obsolete("This method is used by deprecated system variable and should not be used!")]
		private int? GetValuesBelowAboveToleranceSystemVar(SystemVar variable, CallingContext context)
		{
			// Always passes a null index, so these variables use the context's default measurement
			// selection.
			return GetValuesSystemVar(context, null, delegate(MeasurementValue value, bool isAggregatedValue)
			{
				if (isAggregatedValue || !value.Value.HasValue)
				{
					return 0;
				}
				LimitProvider limitProvider = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(value.Characteristic));
				Tolerance tolerance = limitProvider.GetTolerance();
				// Substrings of the variable's name pick the rule. WarningLimit selects the
				// configured warning limit, otherwise the characteristic's tolerance is used.
				// Below compares with the lower limit, and any other name with the upper limit.
				if (variable.Name.Contains("WarningLimit"))
				{
					tolerance = limitProvider.GetLimit(WellKnownToleranceLimits.WarningLimit, _SettingsService.ToleranceLimitsConfiguration);
				}
				if (variable.Name.Contains("Below"))
				{
					// Uses IsLessThanOrEqualTo and IsGreaterThanOrEqualTo on the nullable value,
					// unlike the strict comparisons in IsFirstPassMeasurement.
					if (!value.Value.IsLessThanOrEqualTo(tolerance.LowerTol))
					{
						return 0;
					}
					return 1;
				}
				if (!value.Value.IsGreaterThanOrEqualTo(tolerance.UpperTol))
				{
					return 0;
				}
				return 1;
			});
		}

		[Obsolete("This method is used by deprecated system variable and should not be used!")]
		private double? GetPercentBelowAboveToleranceSystemVar(SystemVar variable, CallingContext context)
		{
			// Divides the count chosen by name by the unfiltered value count. Example: 1 of 4
			// gives 25.0, zero values give 0.0, and a null from either count gives null.
			int? num = GetValuesBelowAboveToleranceSystemVar(variable, context);
			int? num2 = GetValuesSystemVar(context, null);
			if (!num.HasValue || !num2.HasValue)
			{
				return null;
			}
			return (num2.Value > 0) ? (((double)num.Value / (double)num2.Value) * 100.0) : 0.0;
		}
	}
}

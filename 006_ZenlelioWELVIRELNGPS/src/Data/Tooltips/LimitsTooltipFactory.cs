/*
 * Builds tooltip lines and groups for tolerance limits and limit usage, under fixed keys. For each
 * limit in a configuration, the tolerance is resolved through LimitProvider from the entity's
 * attribute values. It is then formatted with the entity's decimals, by default through a
 * current-culture formatter. The limit usage group pairs a percentage value line with a localized
 * usage-mode line.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	public static class LimitsTooltipFactory
	{
		#region Keys

		public const string LimitsGroup = "Limits";

		public const string ToleranceLine = "Tolerance";

		public const string WarningLine = "Warning";

		public const string ControlLimitsLine = "ControlLimits";

		public const string ScrapLimitsLine = "ScrapLimits";

		public const string LimitUsageGroup = "LimitUsage";

		/// <summary>
		/// Evaluates to "LimitUsage.Value"; the mode key below is "LimitUsage.Mode".
		/// </summary>
		public const string LimitUsageValueLine = LimitUsageGroup + ".Value";

		public const string LimitUsageModeLine = LimitUsageGroup + ".Mode";

		public static string GetTooltipKey(WellKnownToleranceLimits limit)
		{
			switch (limit)
			{
			case WellKnownToleranceLimits.Tolerance:
				return ToleranceLine;
			case WellKnownToleranceLimits.Warning:
				return WarningLine;
			case WellKnownToleranceLimits.ControlLimit:
				return ControlLimitsLine;
			case WellKnownToleranceLimits.ScrapLimit:
				return ScrapLimitsLine;
			// Limits outside the four well-known ones get a null key unless the caller passes one.
			default:
				return null;
			}
		}

		#endregion

		#region LimitLine

		public static TooltipLine CreateLimitsLine(ToleranceLimits limit, Tolerance tolerance, int? decimals = null, string key = null, ITooltipValueFormatter<LimitsTooltipValue> valueFormatter = null)
		{
			// The default formatter uses the current culture and UnitValue.DecimalPrecision; null
			// decimals are passed through as is.
			var value = new LimitsTooltipValue(limit.WellKnownLimitKey, tolerance, decimals, valueFormatter ?? new LimitsTooltipValueFormatter(CultureInfo.CurrentCulture, UnitValue.DecimalPrecision));
			return CreateLimitsLine(limit.Name, value, key);
		}

		public static TooltipLine CreateLimitsLine(string label, LimitsTooltipValue value, string key = null)
		{
			// An explicit key wins over the key derived from the limit.
			return new TooltipLine(key ?? GetTooltipKey(value.Key), label, value);
		}

		#endregion

		#region LimitsGroup

		public static TooltipGroup CreateLimitsGroup(ToleranceLimitsConfiguration limitsConfiguration, IInspectionPlanEntity entity, ITooltipValueFormatter<LimitsTooltipValue> valueFormatter = null)
		{
			var limitsLines = CreateLimitsLines(limitsConfiguration, entity, valueFormatter);
			return new TooltipGroup(LimitsGroup, limitsLines);
		}

		public static IEnumerable<TooltipLine> CreateLimitsLines(ToleranceLimitsConfiguration limitsConfiguration, IInspectionPlanEntity entity, ITooltipValueFormatter<LimitsTooltipValue> valueFormatter = null)
		{
			// Null configuration or entity gives no lines. Decimals are read once. Select is lazy,
			// so each enumeration builds a new LimitProvider and resolves every limit again.
			if (limitsConfiguration == null || entity == null)
				return Enumerable.Empty<TooltipLine>();

			var decimals = entity.GetDecimals();
			return limitsConfiguration.Limits.Select(limit =>
			{
				var tolerance = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity)).GetLimit(limit.WellKnownLimitKey, limitsConfiguration);
				return CreateLimitsLine(limit, tolerance, decimals, null, valueFormatter);
			});
		}

		/// <summary>
		/// Resolves limits exactly as CreateLimitsLines does, but returns bare values without
		/// labels or lines.
		/// </summary>
		public static IEnumerable<LimitsTooltipValue> CreateLimitsValues(ToleranceLimitsConfiguration limitsConfiguration, IInspectionPlanEntity entity, ITooltipValueFormatter<LimitsTooltipValue> valueFormatter = null)
		{
			if (limitsConfiguration == null || entity == null)
				return Enumerable.Empty<LimitsTooltipValue>();

			var decimals = entity.GetDecimals();
			return limitsConfiguration.Limits.Select(limit =>
			{
				var tolerance = new LimitProvider(new InspectionPlanEntityAttributeValueProvider(entity)).GetLimit(limit.WellKnownLimitKey, limitsConfiguration);
				return new LimitsTooltipValue(limit.WellKnownLimitKey, tolerance, decimals, valueFormatter ?? new LimitsTooltipValueFormatter(CultureInfo.CurrentCulture, UnitValue.DecimalPrecision));
			});
		}

		#endregion

		#region LimitUsageGroup
		/// <summary>
		/// Being static readonly, the label is resolved once at type initialization, in the culture
		/// active at that moment.
		/// </summary>
		public static readonly string LimitUsageModeLabel = ResourceHelper.Get(typeof(LimitsTooltipFactory), "LimitUsage.Mode");

		public static TooltipGroup CreateLimitUsageGroup(double? value, IInspectionPlanEntity entity, ToleranceLimitsConfiguration limitsConfiguration, WellKnownToleranceLimits limitKey)
		{
			// The value line comes first, then the mode line, which takes the configuration's
			// ToleranceUsageMode.
			var tooltipLines = new List<TooltipLine>
			{
				CreateLimitUsageValueLine(value, limitKey, entity, limitsConfiguration),
				CreateLimitUsageModeLine(limitsConfiguration.ToleranceUsageMode),
			};

			return new TooltipGroup(LimitUsageGroup, tooltipLines);
		}

		public static TooltipLine CreateLimitUsageModeLine(ToleranceUsageMode toleranceUsageMode)
		{
			// Converts the enum member to its localized display text.
			var tooltipValue = new LocalizableEnumConverter(typeof(ToleranceUsageMode)).ConvertToString(toleranceUsageMode);

			return new TooltipLine(LimitUsageModeLine, LimitUsageModeLabel, new LiteralTooltipValue(tooltipValue, null));
		}

		public static TooltipLine CreateLimitUsageValueLine(double? value, WellKnownToleranceLimits limitKey, IInspectionPlanEntity entity, ToleranceLimitsConfiguration limitsConfiguration)
		{
			// The usage from GetLimitUsage is shown with the "P1" format, a percentage with one
			// decimal: 0.853 becomes about 85.3 %, with culture-dependent spacing and symbol.
			var tooltipValue = new NumericTooltipValue(entity.GetLimitUsage(value, limitKey, limitsConfiguration), new FormatNumericTooltipValueFormatter("P1", null));
			return tooltipValue.CreateLimitUsageValueLine(limitKey);
		}

		public static TooltipLine CreateLimitUsageValueLine(this NumericTooltipValue tooltipValue, WellKnownToleranceLimits limitKey)
		{
			return new TooltipLine(LimitUsageValueLine, LimitUsageValueLabel(limitKey), tooltipValue);
		}

		public static string LimitUsageValueLabel(WellKnownToleranceLimits limitKey)
		{
			// The resource key comes from the enum name: Tolerance looks up
			// "LimitUsage.Tolerance".
			return ResourceHelper.Get(typeof(LimitsTooltipFactory), $"LimitUsage.{limitKey}");
		}
		#endregion
	}
}

/*
 * Decides whether a numeric label value meets a rule tied to the inspection plan entity bound to
 * the label's element. Each data-bound Matches takes the first entity the data binding service
 * returns for the element. It then tests the value against a tolerance limit, the signed or
 * absolute tolerance usage, or the page status flag. The deviation condition instead asks the
 * measurement service for reference measurements. The private helpers return null when the value
 * is not a boxed double or no entity is bound, and each Matches that calls them turns that null
 * into false. The out-of-limit and within-limit conditions inherit from two abstract bases that
 * take the limit type from the subclass constructor, while GetDisplayName reads localized text by
 * resource key.
 */
using Common;
using System;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	using Element = Zenlelio.WELVIREL.NGPS.Element.Element;

	public static class QdbNumericLabelDataConditions
	{
		#region condition implementations

		#region PieceStatus

		/// <summary>
		/// Gets the status flag for a value by passing the first bound entity, the lookup service's
		/// catalogs, the configured tolerance limits and the value to
		/// PageStatusHelper.GetStatusColor, with null as the last argument; returns null when the
		/// value is not a double or nothing is bound.
		/// </summary>
		private static PageStatusFlag? GetPageStatus(
			IInspectionPlanLookupService inspectionPlanLookupService,
			IDataBindingService dataBindingService,
			ISettingsService settingsService,
			IDataBindingSource dataBindingSource,
			object value)
		{
			// Only a boxed double passes this test; a boxed int or decimal yields null, so the
			// calling condition does not match.
			if (!(value is double doubleValue))
				return null;

			// Only the first entity returned is used; any further bound entities are ignored.
			IInspectionPlanEntity? inspectionPlanEntity = dataBindingService.GetEntities(dataBindingSource, false).FirstOrDefault();
			if (inspectionPlanEntity == null)
				return null;

			return PageStatusHelper.GetStatusColor(inspectionPlanEntity, inspectionPlanLookupService.Catalogs, settingsService.ToleranceLimitsConfiguration, doubleValue, null);
		}

		#endregion

		#region Tolerance

		/// <summary>
		/// Returns true when the value lies inside the requested limit, false when it lies outside,
		/// and null when the value is not a double or no entity is bound; both limit bases build on
		/// this three-way result.
		/// </summary>
		private static bool? CheckTolerance(
			IDataBindingService dataBindingService,
			ISettingsService settingsService,
			IDataBindingSource dataBindingSource,
			object value,
			WellKnownToleranceLimits limit)
		{
			if (!(value is double doubleValue))
				return null;

			ToleranceLimitsConfiguration configuration = settingsService.ToleranceLimitsConfiguration;

			IInspectionPlanEntity? inspectionPlanEntity = dataBindingService.GetEntities(dataBindingSource, false).FirstOrDefault();
			if (inspectionPlanEntity == null)
				return null;

			// The limit comes from the entity's own attributes, read through LimitProvider using
			// the configured definition for the requested limit type.
			IAttributeValueProvider attributeValueProvider = new InspectionPlanEntityAttributeValueProvider(inspectionPlanEntity);
			LimitProvider limitProvider = new LimitProvider(attributeValueProvider);
			var tolerance = limitProvider.GetLimit(limit, configuration);

			// Negated so that true means inside the limit.
			return !LimitAlgorithms.ValueIsOutOfLimit(doubleValue, tolerance);
		}

		/// <summary>
		/// Returns the bound entity's usage of the Tolerance limit for the value, always against
		/// Tolerance whatever condition calls it; null when the value is not a double or nothing is
		/// bound.
		/// </summary>
		private static double? GetToleranceUsage(IDataBindingService dataBindingService, ISettingsService settingsService, IDataBindingSource dataBindingSource, object value)
		{
			double? toleranceUsage = null;

			if (value is double)
			{
				var d = (double)value;

				IInspectionPlanEntity? inspectionPlanEntity = dataBindingService.GetEntities(dataBindingSource, false).FirstOrDefault();
				if (inspectionPlanEntity == null)
					return null;
				// GetLimitUsage on the entity does the calculation, using the tolerance limit
				// settings from the settings service.
				toleranceUsage = inspectionPlanEntity.GetLimitUsage(d, WellKnownToleranceLimits.Tolerance, settingsService.ToleranceLimitsConfiguration);
			}

			return toleranceUsage;
		}

		#endregion

		/// <summary>
		/// Base for conditions that take no argument and match when the value lies outside one
		/// limit type, which the subclass constructor fixes.
		/// </summary>
		public abstract class OutOfLimitLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IDataBindingService _DataBindingService;
			private readonly ISettingsService _SettingsService;

			/// <summary>
			/// Selects both the limit checked in Matches and the configured limit name shown by
			/// GetDisplayName.
			/// </summary>
			private readonly WellKnownToleranceLimits _LimitType;

			protected OutOfLimitLabelDataCondition(
				IDataBindingService dataBindingService,
				ISettingsService settingsService,
				WellKnownToleranceLimits limit)
				: base(LabelDataConditionCategory.ToleranceLimits, LabelDataConditionArgumentCount.NoArgument)
			{
				// Null services are rejected here, so Matches and GetDisplayName can use the
				// fields without checks.
				_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
				_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");

				_LimitType = limit;
			}

			public override string GetDisplayName(Element element)
			{
				// Uses the configured name of the limit, falling back to the localized enum name
				// only when that name is null; an empty name is kept as is.
				return ResourceHelper.Format(typeof(QdbNumericLabelDataConditions), "OutOfLimit", _SettingsService.ToleranceLimitsConfiguration[_LimitType].Name ?? new LocalizableEnumConverter(typeof(WellKnownToleranceLimits)).ConvertToString(_LimitType));
			}

			public override bool Matches(Element element, object value)
			{
				// CheckTolerance returns true for inside, so only a non-null false here is the
				// out-of-limit case.
				bool? outOfLimit = CheckTolerance(_DataBindingService, _SettingsService, element, value, _LimitType);
				// A null result (value not a double, or no bound entity) gives false, so such a
				// value is reported neither out of nor within the limit.
				return outOfLimit.HasValue && outOfLimit.GetValueOrDefault(false) == false;
			}
		}

		// --------------------------------

		public abstract class WithinLimitLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IDataBindingService _DataBindingService;
			private readonly ISettingsService _SettingsService;

			private readonly WellKnownToleranceLimits _LimitType;

			/// <summary>
			/// Mirrors the out-of-limit base with the same services and limit type, but Matches
			/// returns true only when the value lies inside the limit.
			/// </summary>
			protected WithinLimitLabelDataCondition(
				IDataBindingService dataBindingService,
				ISettingsService settingsService,
				WellKnownToleranceLimits limit)
				: base(LabelDataConditionCategory.ToleranceLimits, LabelDataConditionArgumentCount.NoArgument)
			{
				_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
				_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));

				_LimitType = limit;
			}

			public override string GetDisplayName(Element element)
			{
				return ResourceHelper.Format(typeof(QdbNumericLabelDataConditions), "WithinLimit", _SettingsService.ToleranceLimitsConfiguration[_LimitType].Name ?? new LocalizableEnumConverter(typeof(WellKnownToleranceLimits)).ConvertToString(_LimitType));
			}

			public override bool Matches(Element elem, object value)
			{
				bool? outOfLimit = CheckTolerance(_DataBindingService, _SettingsService, elem, value, _LimitType);
				// GetValueOrDefault(false) maps null to false and otherwise passes the
				// inside-limit result through unchanged.
				return outOfLimit.GetValueOrDefault(false);
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class AbsoluteToleranceUsageGreaterThanLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IDataBindingService _DataBindingService;
			private readonly ISettingsService _SettingsService;

			/// <summary>
			/// Declares one argument, read as DoubleArgument1, which is the threshold for the
			/// magnitude of the tolerance usage.
			/// </summary>
			public AbsoluteToleranceUsageGreaterThanLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(LabelDataConditionCategory.ToleranceUsage, LabelDataConditionArgumentCount.OneArgument)
			{
				_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
				_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
			}

			public override string GetDisplayName(Element element)
			{
				return ResourceHelper.Get(typeof(QdbNumericLabelDataConditions), "AbsoluteToleranceUsageGreaterThan");
			}

			public override bool Matches(Element element, object value)
			{
				double? tolPercent = GetToleranceUsage(_DataBindingService, _SettingsService, element, value);
				// The sign is dropped before comparing: usage -1.2 with argument 1.0 gives 1.2 >
				// 1.0 and matches, while usage exactly 1.0 does not match because the comparison
				// is strict.
				return tolPercent.HasValue && Math.Abs(tolPercent.GetValueOrDefault()) > DoubleArgument1;
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class AbsoluteToleranceUsageLessThanLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IDataBindingService _DataBindingService;
			private readonly ISettingsService _SettingsService;

			public AbsoluteToleranceUsageLessThanLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(LabelDataConditionCategory.ToleranceUsage, LabelDataConditionArgumentCount.OneArgument)
			{
				_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
				_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
			}

			public override string GetDisplayName(Element element)
			{
				return ResourceHelper.Get(typeof(QdbNumericLabelDataConditions), "AbsoluteToleranceUsageLessThan");
			}

			public override bool Matches(Element element, object value)
			{
				double? tolPercent = GetToleranceUsage(_DataBindingService, _SettingsService, element, value);

				// Strict comparison on the magnitude: with argument 1.0, usage 0.5 or -0.5
				// matches, 1.0 or -1.0 does not, and a null usage never matches.
				return tolPercent.HasValue && Math.Abs(tolPercent.GetValueOrDefault()) < DoubleArgument1;
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class OutOfControlLimitLabelDataCondition : OutOfLimitLabelDataCondition
		{
			/// <summary>
			/// Fixes the limit type to Control; each out-of-limit and within-limit subclass differs
			/// only in the limit type passed here.
			/// </summary>
			public OutOfControlLimitLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(dataBindingService, settingsService, WellKnownToleranceLimits.Control)
			{
			}
		}
		#endregion

		#region Misc

		[Browsable(true)]
		public class OutOfScrapLimitLabelDataCondition : OutOfLimitLabelDataCondition
		{
			public OutOfScrapLimitLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(dataBindingService, settingsService, WellKnownToleranceLimits.Scrap)
			{
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class OutOfToleranceLabelDataCondition : OutOfLimitLabelDataCondition
		{
			public OutOfToleranceLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(dataBindingService, settingsService, WellKnownToleranceLimits.Tolerance)
			{
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class OutOfWarningLimitLabelDataCondition : OutOfLimitLabelDataCondition
		{
			public OutOfWarningLimitLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(dataBindingService, settingsService, WellKnownToleranceLimits.Warning)
			{
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class ShowValuesAsDeviationsLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IMeasurementService _MeasurementService;

			/// <summary>
			/// Set to true; Matches here depends on the element's current measurements rather than
			/// on the value passed in.
			/// </summary>
			public override bool UpdateOnPaint { get; } = true;

			/// <summary>
			/// Needs only the measurement service, since matching never looks at the value or the
			/// inspection plan.
			/// </summary>
			public ShowValuesAsDeviationsLabelDataCondition(IMeasurementService measurementService)
				: base(LabelDataConditionCategory.Misc, LabelDataConditionArgumentCount.NoArgument)
			{
				_MeasurementService = measurementService ?? throw new ArgumentNullException("measurementService");
			}

			public override string GetDisplayName(Element element)
			{
				return ResourceHelper.Get(typeof(QdbNumericLabelDataConditions), "ShowValuesAsDeviations");
			}

			public override bool Matches(Element element, object value)
			{
				// True when measurements are available for the element and include at least one
				// reference measurement; a null result from GetAllMeasurements makes the lifted
				// comparison false.
				return _MeasurementService.GetAllMeasurements(element)?.ReferenceMeasurements.Length > 0;
			}
		}

		[Browsable(true)]
		public class ToleranceUsageGreaterThanLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IDataBindingService _DataBindingService;
			private readonly ISettingsService _SettingsService;

			/// <summary>
			/// Same argument layout as the absolute variant, but compares the signed usage.
			/// </summary>
			public ToleranceUsageGreaterThanLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(LabelDataConditionCategory.ToleranceUsage, LabelDataConditionArgumentCount.OneArgument)
			{
				_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
				_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
			}

			public override string GetDisplayName(Element element)
			{
				return ResourceHelper.Get(typeof(QdbNumericLabelDataConditions), "ToleranceUsageGreaterThan");
			}

			public override bool Matches(Element element, object value)
			{
				double? toleranceUsage = GetToleranceUsage(_DataBindingService, _SettingsService, element, value);
				// Signed comparison: usage -1.2 with argument 1.0 does not match here although the
				// absolute variant would; a null usage also gives false.
				return toleranceUsage.HasValue && toleranceUsage > DoubleArgument1;
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class ToleranceUsageLessThanLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IDataBindingService _DataBindingService;
			private readonly ISettingsService _SettingsService;

			public ToleranceUsageLessThanLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(LabelDataConditionCategory.ToleranceUsage, LabelDataConditionArgumentCount.OneArgument)
			{
				_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
				_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
			}

			public override string GetDisplayName(Element element)
			{
				return ResourceHelper.Get(typeof(QdbNumericLabelDataConditions), "ToleranceUsageLessThan");
			}

			public override bool Matches(Element elem, object value)
			{
				double? toleranceUsage = GetToleranceUsage(_DataBindingService, _SettingsService, elem, value);
				// Signed and strict: with argument 1.0, usage -1.2 matches, because any negative
				// usage is below a positive threshold.
				return toleranceUsage.HasValue && toleranceUsage < DoubleArgument1;
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class WithinControlLimitLabelDataCondition : WithinLimitLabelDataCondition
		{
			public WithinControlLimitLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(dataBindingService, settingsService, WellKnownToleranceLimits.Control)
			{
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class WithinRedRangeLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
			private readonly IDataBindingService _DataBindingService;
			private readonly ISettingsService _SettingsService;

			/// <summary>
			/// Unlike the limit conditions, also needs the inspection plan lookup service, whose
			/// catalogs GetPageStatus passes to the status helper.
			/// </summary>
			public WithinRedRangeLabelDataCondition(
				IInspectionPlanLookupService inspectionPlanLookupService,
				IDataBindingService dataBindingService,
				ISettingsService settingsService)
				: base(LabelDataConditionCategory.Misc, LabelDataConditionArgumentCount.NoArgument)
			{
				_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException("inspectionPlanLookupService");
				_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
				_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
			}

			public override string GetDisplayName(Element element)
			{
				return ResourceHelper.Get(typeof(QdbNumericLabelDataConditions), "WithinRedRange");
			}

			public override bool Matches(Element element, object value)
			{
				PageStatusFlag? status = GetPageStatus(_InspectionPlanLookupService, _DataBindingService, _SettingsService, element, value);
				// Matches only the Error flag; Warning, any other flag, or null gives false.
				return status.HasValue && status == PageStatusFlag.Error;
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class WithinScrapLimitLabelDataCondition : WithinLimitLabelDataCondition
		{
			public WithinScrapLimitLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(dataBindingService, settingsService, WellKnownToleranceLimits.Scrap)
			{
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class WithinToleranceLabelDataCondition : WithinLimitLabelDataCondition
		{
			public WithinToleranceLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(dataBindingService, settingsService, WellKnownToleranceLimits.Tolerance)
			{
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class WithinWarningLimitLabelDataCondition : WithinLimitLabelDataCondition
		{
			public WithinWarningLimitLabelDataCondition(IDataBindingService dataBindingService, ISettingsService settingsService)
				: base(dataBindingService, settingsService, WellKnownToleranceLimits.Warning)
			{
			}
		}

		// --------------------------------

		[Browsable(true)]
		public class WithinYellowRangeLabelDataCondition : NumericLabelDataConditionBase
		{
			private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
			private readonly IDataBindingService _DataBindingService;
			private readonly ISettingsService _SettingsService;

			/// <summary>
			/// Takes the same three services as the red range condition and differs only in the
			/// flag it tests.
			/// </summary>
			public WithinYellowRangeLabelDataCondition(
				IInspectionPlanLookupService inspectionPlanLookupService,
				IDataBindingService dataBindingService,
				ISettingsService settingsService)
				: base(LabelDataConditionCategory.Misc, LabelDataConditionArgumentCount.NoArgument)
			{
				_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException("inspectionPlanLookupService");
				_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
				_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
			}

			public override string GetDisplayName(Element element)
			{
				return ResourceHelper.Get(typeof(QdbNumericLabelDataConditions), "WithinYellowRange");
			}

			public override bool Matches(Element element, object value)
			{
				PageStatusFlag? status = GetPageStatus(_InspectionPlanLookupService, _DataBindingService, _SettingsService, element, value);
				// Matches only the Warning flag, so a value flagged Error does not count as within
				// the yellow range.
				return status.HasValue && status == PageStatusFlag.Warning;
			}
		}
		#endregion
	}
}

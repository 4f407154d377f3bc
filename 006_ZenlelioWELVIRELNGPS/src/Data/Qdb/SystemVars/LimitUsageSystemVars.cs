/*
 * Exposes report system variables that return how far a measurement value uses a tolerance,
 * warning, control or scrap limit, with a variant limited to the first characteristic. The shorter
 * overloads fill missing arguments with null and pass them down to the four-argument form. That
 * form takes the element and data provider from the calling context and calls ComputeValue.
 * ComputeValue parses the limit type and tolerance mode, then hands MeasurementValueHelper a
 * callback that runs GetLimitUsage on each value. GetLimitUsageSamples and the description methods
 * supply the expression editor with one example per enum value, built from the same constants and
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
	/// <summary>
	///     This class implements a system var that can be used to get the limit usage for a measurement value in a
	///     report. Example: Qdb.MeasurementValue.LimitUsage(&lt;TypeName&gt;)
	/// </summary>
	[ReportingCategory(EnumReportingSystemVarCategory.DataProvider)]
	[ReportingSubCategory(EnumReportingSystemVarSubCategory.MeasurementValue)]
	[OrderPriority(2000)]
	[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
	[TextsFromResource]
	public class LimitUsageSystemVars
	{
		#region Constants

		/// <summary>
		/// These names key the SysVarName attributes and are compared in GetLimitUsageSamples to
		/// pick the matching description method.
		/// </summary>
		public const string LimitUsageName = "Qdb.MeasurementValue.LimitUsage";
		public const string LimitUsageForFirstCharacteristicName = "Qdb.MeasurementValue.LimitUsageForFirstCharacteristic";

		#endregion

		#region Fields

		/// <summary>
		/// Used together with the calling context to obtain the ISystemVarDataProvider for each
		/// evaluation.
		/// </summary>
		private readonly IInstanceResolver _InstanceResolver;
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly IMeasurementService _MeasurementService;
		/// <summary>
		/// Supplies the ToleranceLimitsConfiguration, which is read again on every evaluation and
		/// every sample request rather than cached.
		/// </summary>
		private readonly ISettingsService _SettingsService;

		#endregion

		#region Constructor

		public LimitUsageSystemVars(IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, ISettingsService settingsService, IInstanceResolver instanceResolver)
		{
			// Every dependency is required, so a null argument fails at construction instead of
			// during report evaluation.
			this._InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			this._MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			this._SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			this._InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
		}

		#endregion

		#region LimitUsageSystemVar Implementation

		[SysVarName(LimitUsageName)]
		[ExamplesMethod(nameof(GetLimitUsageSamples), null)]
		[DescriptionMethod(nameof(CreateLimitUsageDescription))]
		public object LimitUsage(CallingContext context, [DefValue(WellKnownToleranceLimits.Tolerance)] string limitTypeName)
		{
			// A null index and a null tolModeName reach ComputeValue, where the missing
			// tolModeName selects the configured tolerance usage mode.
			return LimitUsage(context, limitTypeName, null);
		}

		[SysVarName(LimitUsageName)]
		[ExamplesMethod(nameof(GetLimitUsageSamples), null)]
		[DescriptionMethod(nameof(CreateLimitUsageDescription))]
		[DefaultOverload]
		public object LimitUsage(
			CallingContext context,
			[DefValue(WellKnownToleranceLimits.Tolerance)]
			string limitTypeName,
			[DefValue(-1)]
			int? index)
		{
			return LimitUsage(context, limitTypeName, index, null);
		}

		[SysVarName(LimitUsageName)]
		[ExamplesMethod(nameof(GetLimitUsageSamples), null)]
		[DescriptionMethod(nameof(CreateLimitUsageDescription))]
		public object LimitUsage(
			CallingContext context,
			[DefValue(WellKnownToleranceLimits.Tolerance)]
			string limitTypeName,
			[DefValue(-1)]
			int? index,
			string tolModeName)
		{
			Element.Element element = CallingContextHelper.ExtractElement(context);
			ISystemVarDataProvider systemVarDataProvider = CallingContextHelper.ExtractSystemVarDataProvider(this._InstanceResolver, context);

			// False leaves the lookup unrestricted, while the first-characteristic variant passes
			// true at this position.
			return this.ComputeValue(element, systemVarDataProvider, limitTypeName, tolModeName, index, false);
		}

		#endregion

		#region LimitUsageForFirstCharacteristic SystemVar Implementation

		/// <summary>
		///     This class implements a system var that can be used to get the limit usage (ok, warn, ctrl, scrap)
		///     for the first characteristic of a measurement in a report.<br />
		/// </summary>
		/// <example>
		///     <code>Qdb.MeasurementValue.LimitUsageForFirstCharacteristic(value)</code>
		///     <code>Qdb.MeasurementValue.LimitUsageForFirstCharacteristic("Control")</code>
		/// </example>
		[SysVarName(LimitUsageForFirstCharacteristicName)]
		[ExamplesMethod(nameof(GetLimitUsageSamples), null)]
		[DescriptionMethod(nameof(CreateLimitUsageDescriptionForFirstCharacteristic))]
		[DefaultOverload]
		public object LimitUsageForFirstCharacteristic(CallingContext context, [DefValue(WellKnownToleranceLimits.Tolerance)] string limitTypeName)
		{
			return this.LimitUsageForFirstCharacteristic(context, limitTypeName, null);
		}

		[SysVarName(LimitUsageForFirstCharacteristicName)]
		[ExamplesMethod(nameof(GetLimitUsageSamples), null)]
		[DescriptionMethod(nameof(CreateLimitUsageDescriptionForFirstCharacteristic))]
		[DefaultOverload]
		public object LimitUsageForFirstCharacteristic(
			CallingContext context,
			[DefValue(WellKnownToleranceLimits.Tolerance)]
			string limitTypeName,
			[DefValue(-1)]
			int? index)
		{
			return this.LimitUsageForFirstCharacteristic(context, limitTypeName, index, null);
		}


		[SysVarName(LimitUsageForFirstCharacteristicName)]
		[ExamplesMethod(nameof(GetLimitUsageSamples), null)]
		[DescriptionMethod(nameof(CreateLimitUsageDescriptionForFirstCharacteristic))]
		public object LimitUsageForFirstCharacteristic(
			CallingContext context,
			[DefValue(WellKnownToleranceLimits.Tolerance)]
			string limitTypeName,
			[DefValue(-1)]
			int? index,
			string tolModeName)
		{
			Element.Element element = CallingContextHelper.ExtractElement(context);
			ISystemVarDataProvider systemVarDataProvider = CallingContextHelper.ExtractSystemVarDataProvider(this._InstanceResolver, context);

			return this.ComputeValue(element, systemVarDataProvider, limitTypeName, tolModeName, index, true);
		}

		#endregion

		#region Private Methods

		private object ComputeValue(Element.Element element, ISystemVarDataProvider systemVarDataProvider, string limitTypeName, string tolModeName, int? index, bool restrictToFirstCharacteristic)
		{
			// Without a data provider the result is null, and the settings are never read.
			if (systemVarDataProvider == null) return null;

			// Parsing ignores case, so "warning" yields Warning. An unknown name leaves limitType
			// at the enum's default value, so no exception is thrown.
			Enum.TryParse(limitTypeName, true, out WellKnownToleranceLimits limitType);
			ToleranceLimitsConfiguration configuration = this._SettingsService.ToleranceLimitsConfiguration;

			ToleranceUsageMode tolMode;
			// Only a null or empty name falls back to the configured mode. A name that is given
			// but cannot be parsed yields the enum's default value, not the configured mode.
			if (string.IsNullOrEmpty(tolModeName)) tolMode = configuration.ToleranceUsageMode;
			else Enum.TryParse(tolModeName, true, out tolMode);

			// The callback captures limitType, tolMode and configuration, so each value the helper
			// visits is evaluated under the same settings.
			return MeasurementValueHelper.GetMeasurementValueAttribute(
				this._InspectionPlanService,
				this._MeasurementService,
				element,
				systemVarDataProvider,
				restrictToFirstCharacteristic,
				index,
				1,
				null,
				(value, entity) =>
				{
					return GetLimitUsage(value, entity, limitType, tolMode, configuration);
				});
		}

		/// <summary>
		/// The parameter index selects the examples. 2 lists the tolerance modes, 0 lists quoted
		/// limit type names, and -1 lists complete calls. Any other index, such as 1, passes
		/// through the loop but adds nothing and returns an empty array.
		/// </summary>
		[DoNotGenerateSystemVariable]
		public SystemVarSampleValue[] GetLimitUsageSamples(FreeCallContext context, int parameterIndex)
		{
			List<SystemVarSampleValue> list = new List<SystemVarSampleValue>();
			SystemVar currentSystemVar = context.CurrentSystemVar;
			SystemVarOrderAttribute orderAttribute = SystemVarOrderAttribute.Priority2000;

			// The array is changed in place at slot 0 on each pass, and GenerateCall reads it
			// right away, so each generated call carries its own limit type.
			object[] defaultParameterValues = currentSystemVar.GetDefaultParameterValues();
			if (parameterIndex == 2)
			{
				// add all available values for the tolerance usage mode
				foreach (ToleranceUsageMode tolMode in Enum.GetValues(typeof(ToleranceUsageMode)).Cast<ToleranceUsageMode>())
				{
					string tolModeDescription = GetToleranceModeDescription(tolMode);

					list.Add(new SystemVarSampleValue(
						@"""" + tolMode + @"""",
						tolModeDescription, null, orderAttribute, tolModeDescription));
				}
			}
			else
			{
				ToleranceLimitsConfiguration toleranceConfig = this._SettingsService.ToleranceLimitsConfiguration;

				foreach (WellKnownToleranceLimits wkLimitType in Enum.GetValues(typeof(WellKnownToleranceLimits)).Cast<WellKnownToleranceLimits>())
				{
					defaultParameterValues[0] = wkLimitType.ToString();
					// The description follows the variable currently being edited, so
					// first-characteristic samples get the suffixed text.
					string description = currentSystemVar.Name == LimitUsageName
						? this.CreateLimitUsageDescription(context, defaultParameterValues)
						: this.CreateLimitUsageDescriptionForFirstCharacteristic(context, defaultParameterValues);
					if (parameterIndex != -1)
					{
						if (parameterIndex == 0) // all limit types
						{
							// The display text is the Name of the matching limit set in the
							// current tolerance configuration.
							list.Add(new SystemVarSampleValue(@"""" + wkLimitType +
								@"""", toleranceConfig[wkLimitType].Name, null, orderAttribute, description));
						}
					}
					else
					{
						// add all available values for the limit type
						list.Add(new SystemVarSampleValue(
							SystemExpressionEngine.GenerateCall(currentSystemVar, defaultParameterValues),
							toleranceConfig[wkLimitType].Name, null,
							orderAttribute, description));
					}
				}
			}

			return list.ToArray();
		}

		[DoNotGenerateSystemVariable]
		public string CreateLimitUsageDescription(FreeCallContext context, object[] arguments)
		{
			// Only the first argument is used. A value that does not parse becomes the enum's
			// default value and is then described by the switch below.
			Enum.TryParse(arguments[0].ToString(), true, out WellKnownToleranceLimits limitType);

			return GetLimitUsageDescription(limitType);
		}

		[DoNotGenerateSystemVariable]
		public string CreateLimitUsageDescriptionForFirstCharacteristic(FreeCallContext context, object[] arguments)
		{
			// The base limit usage description gets a localized suffix in parentheses.
			return this.CreateLimitUsageDescription(context, arguments) + " (" + ResourceHelper.Get<LimitUsageSystemVars>("ForFirstCharacteristic") + ")";
		}

		private static string GetLimitUsageDescription(WellKnownToleranceLimits limitType)
		{
			switch (limitType)
			{
				case WellKnownToleranceLimits.Tolerance:
					return ResourceHelper.Get<LimitUsageSystemVars>("ToleranceUsage");
				case WellKnownToleranceLimits.Warning:
					return ResourceHelper.Get<LimitUsageSystemVars>("WarningLimitUsage");
				case WellKnownToleranceLimits.Control:
					return ResourceHelper.Get<LimitUsageSystemVars>("ControlLimitUsage");
				case WellKnownToleranceLimits.Scrap:
					return ResourceHelper.Get<LimitUsageSystemVars>("ScrapLimitUsage");
				// Any value outside the four named limits gets the generic title.
				default:
					return ResourceHelper.Get<LimitUsageSystemVars>("LimitUsage.Title");
			}
		}

		private static string GetToleranceModeDescription(ToleranceUsageMode tolMode)
		{
			// The converter turns the enum value into its localized display text, which serves as
			// both the label and the description of the sample.
			LocalizableEnumConverter localizableEnumConverter = new LocalizableEnumConverter(typeof(ToleranceUsageMode));
			return localizableEnumConverter.ConvertToString(tolMode);
		}

		private static object GetLimitUsage(object value, IInspectionPlanEntity entity, WellKnownToleranceLimits limitType, ToleranceUsageMode tolMode,
			ToleranceLimitsConfiguration configuration)
		{
			// A new configuration object holds the same four limit sets but the requested mode, so
			// the per-call mode override is never written into the shared settings instance.
			ToleranceLimitsConfiguration usedConfiguration = new ToleranceLimitsConfiguration(configuration.WarningLimits, configuration.ControlLimits, configuration.ToleranceLimits,
				configuration.ScrapLimits)
			{
				ToleranceUsageMode = tolMode
			};

			// Only boxed doubles are evaluated. Any other value, including a boxed int or null,
			// returns a null double?, which boxes to a null object.
			return value is double doubleValue ? entity.GetLimitUsage(doubleValue, limitType, usedConfiguration) : default(double?);
		}

		#endregion
	}
}

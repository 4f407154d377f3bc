using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
	/// <summary>
	///     This class implements a system variable that can be used to get the measurement attributes
	///     (Qdb.Measurement(0)) for a measurement.<br />
	/// </summary>
	[ReportingCategory(EnumReportingSystemVarCategory.DataProvider)]
	[ReportingSubCategory(EnumReportingSystemVarSubCategory.Measurement)]
	[OrderPriority(3000)]
	[ReportHint(SystemVarMeasurementDataType.Measurements)]
	[ExamplesMethod(nameof(CreateExamples), null)]
	[DescriptionMethod(nameof(CreateDescription))]
	[TextsFromResource]
	public class MeasurementAttributeSystemVars
	{
		#region Constants

		public const string Name = "Qdb.Measurement";

		#endregion

		#region Fields

		private readonly IInstanceResolver _InstanceResolver;
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly IMeasurementService _MeasurementService;

		#endregion

		#region Constructor

		public MeasurementAttributeSystemVars(IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, IInstanceResolver instanceResolver)
		{
			this._InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			this._MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			this._InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
		}

		#endregion

		#region MeasurementAttributeSystemVar implementation

		/// <summary>
		///     This function is used to get the qdb measurement attribute value (e.g. workpiece) of a measurement.
		/// </summary>
		/// <example>
		///     This example shows how to access the workpiece attribute.<br />
		///     <code>Qdb.Measurement(4)</code> or as shortcut <code>Qdb.Measurement</code>
		/// </example>
		[SysVarName(Name)]
		public object Measurement(CallingContext context, [DefValue(4)] int? key)
		{
			// Missing index and catalog column are passed as null. Key checking and lookup happen
			// in the full overload.
			return this.Measurement(context, key, null, null);
		}

		[SysVarName(Name)]
		[DefaultOverload]
		public object Measurement(CallingContext context, [DefValue(4)] int? key, [DefValue(-1)] int? index)
		{
			return this.Measurement(context, key, index, null);
		}

		/// <summary>
		///     This function is used to get the qdb measurement attribute value (e.g. workpiece) of a measurement. If the
		///     attribute type is 'Catalog', you can specify that a specific catalog column should be displayed. Default is the
		///     first column (...value).
		/// </summary>
		/// <example>
		///     This example shows how to access the workpiece attribute.<br />
		///     <code>Qdb.Measurement(4)</code> or as shortcut <code>Qdb.Measurement</code>
		/// </example>
		/// <example>
		///     This example shows how to access a specific catalog column<br />
		///     <code>Qdb.Measurement(4, -1, 1)</code> Qdb.Measurement.value
		///     <code>Qdb.Measurement(4, -1, 2)</code> Qdb.Measurement.caption
		///     <code>Qdb.Measurement(4, -1, 3)</code> Qdb.Measurement.description
		/// </example>
		[SysVarName(Name)]
		public object Measurement(CallingContext context, [DefValue(4)] int? key, [DefValue(-1)] int? index, int? catalogColumn)
		{
			this.CheckAttributeKey(key);

			Element.Element element = CallingContextHelper.ExtractElement(context);
			ISystemVarDataProvider systemVarDataProvider = CallingContextHelper.ExtractSystemVarDataProvider(this._InstanceResolver, context);

			return MeasurementValueHelper.GetMeasurementValueAttribute(this._InspectionPlanService, this._MeasurementService, element, systemVarDataProvider, false, index, key, catalogColumn);
		}


		private void CheckAttributeKey(int? key)
		{
			// Key checking is skipped when there is no configuration or no visible measurement
			// attribute, so any key then reaches the lookup unchecked.
			if (this._InspectionPlanService.Configuration == null || !this._InspectionPlanService.Configuration.MeasurementAttributes.Any(definition => definition.IsVisible()))
			{
				return;
			}

			// A null key is not checked. The cast to ushort wraps negative or too-large keys, for
			// example -1 becomes 65535, before the key is tested against the configuration.
			if (key.HasValue &&
				!DataService.Rest.ConfigurationExtensions.IsMeasurementKey(this._InspectionPlanService.Configuration, (ushort)key.Value))
			{
				// An unknown key stops evaluation with a localized error instead of returning an
				// empty value.
				throw new EvaluationException(ResourceHelper.Get<MeasurementAttributeSystemVars>("InvalidAttributeKeyError"));
			}
		}

		#endregion

		#region Create SystemVar Examples

		[DoNotGenerateSystemVariable]
		public SystemVarSampleValue[] CreateExamples(FreeCallContext context, int parameterIndex)
		{
			List<SystemVarSampleValue> list = new List<SystemVarSampleValue>();
			SystemVar currentSystemVar = context.CurrentSystemVar;

			// Without a configuration no attribute is known, so the editor gets an empty sample
			// list.
			if (this._InspectionPlanService.Configuration == null)
			{
				return list.ToArray();
			}

			List<AbstractAttributeDefinition> allMeasurementAttributes = new List<AbstractAttributeDefinition>();
			allMeasurementAttributes.AddRange(this._InspectionPlanService.Configuration.MeasurementAttributes.Where(a => a.IsVisible()));

			object[] defaultParameterValues = currentSystemVar.GetDefaultParameterValues();
			foreach (AbstractAttributeDefinition attribute in allMeasurementAttributes)
			{
				SystemVarOrderAttribute defaultOrder = SystemVarOrderAttribute.Default;

				// Key 4 is the default key of this variable, so its sample is given the higher
				// priority and listed ahead of the others.
				if (attribute.Key == MetaAttributes.Measurement.MeasTime)
				{
					defaultOrder = SystemVarOrderAttribute.Priority3000;
				}

				// The shared default-argument array is reused across iterations, with only the key
				// replaced before each call is generated.
				defaultParameterValues[0] = attribute.Key;

				// Only the key parameter, index 0, has sample values. Index -1 asks for complete
				// example calls, and other parameters get none.
				if (parameterIndex != -1)
				{
					if (parameterIndex == 0) // Attribute key
					{
						list.Add(new SystemVarSampleValue(attribute.Key.ToString(CultureInfo.InvariantCulture), attribute.Description, null,
							defaultOrder, null));
					}
				}
				else
				{
					list.Add(new SystemVarSampleValue(
						SystemExpressionEngine.GenerateCall(currentSystemVar, defaultParameterValues),
						attribute.Description,
						null, defaultOrder, null));
				}
			}

			return list.ToArray();
		}

		[DoNotGenerateSystemVariable]
		public string CreateDescription(FreeCallContext context, object[] arguments)
		{
			return ReportSystemVarHelper.CreateDescription(this._InspectionPlanService, arguments);
		}

		#endregion
	}
}

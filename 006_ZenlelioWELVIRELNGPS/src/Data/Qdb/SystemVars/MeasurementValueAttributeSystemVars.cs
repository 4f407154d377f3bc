using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;

#nullable enable
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    /// <summary>
    /// Static methods as providers for system variables which provide access to the measurement value data.
    /// </summary>
    /// <remarks>Do not remove a (publicly viewable) method or change its signature.</remarks>
    [ReportingCategory(EnumReportingSystemVarCategory.DataProvider)]
    [ReportingSubCategory(EnumReportingSystemVarSubCategory.MeasurementValue)]
    [OrderPriority(4000)]
    [ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
    [ExamplesMethod(nameof(CreateExamples))]
    [TextsFromResource]
    public class MeasurementValueAttributeSystemVars
    {
        #region Constants
        public const string MeasurementValueName = "Qdb.MeasurementValue";
        public const string MeasurementValueForFirstCharacteristicName = "Qdb.MeasurementValueForFirstCharacteristic";
        #endregion

        #region Fields

        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IMeasurementService _MeasurementService;
        private readonly IInstanceResolver _InstanceResolver;

        #endregion

        #region Constructors

        public MeasurementValueAttributeSystemVars(IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, IInstanceResolver instanceResolver)
        {
            // All three services are required and are checked once here, which lets the methods
            // below use them without null checks.
            this._InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            this._MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            this._InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
        }

        #endregion

        #region Public

        /// <summary>
        /// Gets the measurement value of an ValueAttribute.
        /// </summary>
        /// <param name="context">Current call context.</param>
        /// <param name="key">Key of the value attribute.</param>
        /// <returns>The value of the attribute an measurement or -1 if no data is found.</returns>
        [SysVarName(MeasurementValueName)]
        [DescriptionMethod(nameof(CreateDescription))]
        public object MeasurementValue(CallingContext context, [DefValue((ushort)1)] int? key)
        {
            // A null index is passed on, so the omitted-index case is decided by the
            // four-parameter overload and the helper.
            return this.MeasurementValue(context, key, null);
        }

        /// <summary>
        /// Gets the measurement value of an ValueAttribute at a an 1 based index.
        /// </summary>
        /// <param name="context">Current call context.</param>
        /// <param name="key">Key of the value attribute.</param>
        /// <param name="index">Index based measurement value which should be returned.The last value is the default.</param>
        /// <returns>The value of the attribute an measurement or -1 if no data is found.</returns>
        [SysVarName(MeasurementValueName)]
        [DefaultOverload]
        [DescriptionMethod(nameof(CreateDescription))]
        public object MeasurementValue(CallingContext context, [DefValue((ushort)1)] int? key, [DefValue(-1)] int? index)
        {
            // A null catalogColumn is forwarded, so no catalog column is requested unless the
            // caller supplies one.
            return this.MeasurementValue(context, key, index, null);
        }

        /// <summary>
        /// Gets the measurement value of an ValueAttribute at a an 1 based index.
        /// </summary>
        /// <param name="context">Current call context.</param>
        /// <param name="key">Key of the value attribute.</param>
        /// <param name="index">Index based measurement value which should be returned.The last value is the default.</param>
        /// <param name="catalogColumn">Needed if the value attribute is reference to an attribute catalog. Specifies the wanted catalog column which should be get for the catalog row with valattr value as key can be zero based index or 'Id' or 'Description' or a null value. </param>
        /// <returns>The value of the attribute an measurement or -1 if no data is found.</returns>
        [SysVarName(MeasurementValueName)]
        [DescriptionMethod(nameof(CreateDescription))]
        public object MeasurementValue(CallingContext context, [DefValue((ushort)1)] int? key, [DefValue(-1)] int? index, int? catalogColumn)
        {
            // The key is checked before the element and data provider are pulled from the context,
            // so an invalid key fails without touching the context.
            this.CheckAttributeKey(key);

            var element = global::Zenlelio.WELVIREL.NGPS.SystemVariables.CallingContextHelper.ExtractElement(context);
            var dataProvider = global::Zenlelio.WELVIREL.NGPS.SystemVariables.CallingContextHelper.ExtractSystemVarDataProvider(this._InstanceResolver, context);

            // The boolean false selects the plain measurement value, as opposed to the first
            // characteristic; index, key and catalogColumn are forwarded as given, nulls included.
            return MeasurementValueHelper.GetMeasurementValueAttribute(this._InspectionPlanService, this._MeasurementService, element, dataProvider, false, index, key, catalogColumn);
        }

        /// <summary>
        /// Gets the measurement value of the first characteristic with an ValueAttribute as catalog reference.
        /// </summary>
        /// <param name="context">Current call context.</param>
        /// <param name="key">Key of the value attribute.</param>
        /// <returns>The value of the attribute an measurement or -1 if no data is found.</returns>
        [SysVarName(MeasurementValueForFirstCharacteristicName)]
        [DescriptionMethod(nameof(CreateDescriptionForFirstCharacteristic))]
        public object MeasurementValueForFirstCharacteristic(CallingContext context, [DefValue((ushort)1)] int? key)
        {
            return this.MeasurementValueForFirstCharacteristic(context, key, null);
        }

        /// <summary>
        /// Gets the measurement value of the first characteristic at an 1 based index with an ValueAttribute as catalog reference.
        /// </summary>
        /// <param name="context">Current call context.</param>
        /// <param name="key">Key of the value attribute.</param>
        /// <param name="index">Index based measurement value which should be returned.The last value is the default.</param>
        /// <returns>The value of the attribute an measurement or -1 if no data is found.</returns>
        [SysVarName(MeasurementValueForFirstCharacteristicName)]
        [DefaultOverload]
        [DescriptionMethod(nameof(CreateDescriptionForFirstCharacteristic))]
        public object MeasurementValueForFirstCharacteristic(CallingContext context, [DefValue((ushort)1)] int? key, [DefValue(-1)] int? index)
        {
            return this.MeasurementValueForFirstCharacteristic(context, key, index, null);
        }

        /// <summary>
        /// Gets the measurement value of the first characteristic at an 1 based index with an ValueAttribute as catalog reference.
        /// </summary>
        /// <param name="context">Current call context.</param>
        /// <param name="key">Key of the value attribute.</param>
        /// <param name="index">Index based measurement value which should be returned.The last value is the default.</param>
        /// <param name="catalogColumn">Needed if the value attribute is reference to an attribute catalog. Specifies the wanted catalog column which should be get for the catalog row with valattr value as key can be zero based index or 'Id' or 'Description' or a null value.</param>
        /// <returns>The value of the attribute an measurement or -1 if no data is found.</returns>
        [SysVarName(MeasurementValueForFirstCharacteristicName)]
        [DescriptionMethod(nameof(CreateDescriptionForFirstCharacteristic))]
        public object MeasurementValueForFirstCharacteristic(CallingContext context, [DefValue((ushort)1)] int? key, [DefValue(-1)] int? index, int? catalogColumn)
        {
            // The key is validated first here as well, matching the order used in
            // MeasurementValue.
            this.CheckAttributeKey(key);

            var element = global::Zenlelio.WELVIREL.NGPS.SystemVariables.CallingContextHelper.ExtractElement(context);
            var dataProvider = global::Zenlelio.WELVIREL.NGPS.SystemVariables.CallingContextHelper.ExtractSystemVarDataProvider(this._InstanceResolver, context);

            // The boolean true selects the first-characteristic lookup; everything else matches
            // the plain MeasurementValue path.
            return MeasurementValueHelper.GetMeasurementValueAttribute(this._InspectionPlanService, this._MeasurementService, element, dataProvider, true, index, key, catalogColumn);
        }

        /// <summary>
        /// Checks the attribute key against the qdb configuration.
        /// </summary>
        /// <param name="key">Key of the value attribute.</param>
        private void CheckAttributeKey(int? key)
        {
            // don't generate errors if there is no configuration or no visible qdb attribute
            if (this._InspectionPlanService.Configuration == null || !this._InspectionPlanService.Configuration.ValueAttributes.Any(definition => definition.IsVisible()))
            {
                return;
            }

            // The cast to ushort is unchecked, so a negative or oversized key wraps around: -1
            // becomes 65535 and 65537 becomes 1, and it is that wrapped value that IsValueKey
            // tests. A null key skips the check entirely and is passed on unchanged.
            if (key != null && !this._InspectionPlanService.Configuration.IsValueKey((ushort)key))
            {
                // Validation failure surfaces as an EvaluationException, so the report expression
                // fails instead of returning the -1 no-data result.
                throw new EvaluationException(ResourceHelper.Get<MeasurementValueAttributeSystemVars>("InvalidAttributeKeyError"));
            }
        }

        #endregion

        #region Examples

        /// <summary>
        /// This marker keeps the example provider, which is referenced through ExamplesMethod, from
        /// being exposed as a report system variable itself.
        /// </summary>
        [DoNotGenerateSystemVariable]
        public SystemVarSampleValue[] CreateExamples(FreeCallContext context, int parameterIndex)
        {
            List<SystemVarSampleValue> row = new List<SystemVarSampleValue>();

            // get current system variable
            SystemVar systemVariable = context.CurrentSystemVar;

            // the description texts are created using the system variables themselves. That method does not care much of qdb attributes and produces output based on IDs and below.
            // therefore we need to create examples from the visible qdb attributes

            if (this._InspectionPlanService.Configuration == null)
            {
                // Without a configuration there are no attributes to list, so this returns an
                // empty array rather than null.
                return row.ToArray();
            }

            List<AbstractAttributeDefinition> visibleAttributes = new List<AbstractAttributeDefinition>();
            visibleAttributes.AddRange(this._InspectionPlanService.Configuration.ValueAttributes.Where((a) => a.IsVisible()));

            // The same parameters array is reused for every attribute and only element 0 is
            // overwritten, so each description and generated call sees the current key together
            // with the unchanged default values for the remaining parameters.
            object[] parameters = systemVariable.GetDefaultParameterValues();
            foreach (AbstractAttributeDefinition attribute in visibleAttributes)
            {
                // get order of sample
                SystemVarOrderAttribute order = SystemVarOrderAttribute.Priority4000;
                // Attribute key 1 gets Priority5000 instead of Priority4000, which sets it apart
                // from the other attributes in the sample ordering.
                if (attribute.Key == MetaAttributes.Value.LocalValue)
                {
                    order = SystemVarOrderAttribute.Priority5000;
                }

                // set first parameter to current key
                parameters[0] = attribute.Key;

                // create description of this variable with as much hints as possible.
                string? description = systemVariable.Name == MeasurementValueName ? this.CreateDescription(context, parameters) : this.CreateDescriptionForFirstCharacteristic(context, parameters);
                // A parameterIndex of -1 comes from code completion and yields complete calls; any
                // other index yields bare key samples, and those are only produced for index 0.
                if (parameterIndex != -1)
                {
                    // only check for parameterIndex 0, another parameters are generated for code completion only.
                    // code completion calls this method with parameterIndex -1
                    if (parameterIndex == 0)
                    {
                        // Keys are formatted with the invariant culture so the sample text does
                        // not change with the editor's regional settings.
                        row.Add(new SystemVarSampleValue(attribute.Key.ToString(CultureInfo.InvariantCulture), description, null, order));
                    }
                }
                else
                {
                    // The call text is generated from the system variable and the current
                    // parameter array, so it contains the current key plus the default index.
                    row.Add(new SystemVarSampleValue(global::Zenlelio.WELVIREL.Globals.SystemExpressions.SystemExpressionEngine.GenerateCall(systemVariable, parameters), description, null, order));
                }
            }

            return row.ToArray();
        }

        [DoNotGenerateSystemVariable]
        public string? CreateDescription(FreeCallContext context, object?[]? arguments)
        {
            return ReportSystemVarHelper.CreateDescription(this._InspectionPlanService, arguments);
        }

        [DoNotGenerateSystemVariable]
        public string? CreateDescriptionForFirstCharacteristic(FreeCallContext context, object?[]? arguments)
        {
            string? description = ReportSystemVarHelper.CreateDescription(this._InspectionPlanService, arguments);
            // A null or empty base description returns null instead of producing a lone suffix
            // such as " (…)".
            if (string.IsNullOrEmpty(description))
            {
                return null;
            }

            // The localized marker goes in parentheses after the base description, for example
            // "Diameter" becomes "Diameter (<ForFirstCharacteristic text>)".
            return description + " (" + ResourceHelper.Get<MeasurementValueAttributeSystemVars>("ForFirstCharacteristic") + ")";
        }

        #endregion
    }
}

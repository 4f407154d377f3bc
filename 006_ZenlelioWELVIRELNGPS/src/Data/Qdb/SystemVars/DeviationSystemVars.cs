/*
 * Exposes deviation system variables, which give a measured double minus a reference point read
 * from its inspection plan entity: either the nominal value or the middle of the tolerance. Each
 * public overload pulls the element and data provider from the calling context and passes them to
 * ComputeValue. ComputeValue parses the reference name and hands value lookup to
 * MeasurementValueHelper, passing GetDeviation as the per-value callback. The first-characteristic
 * variable differs only by the restriction flag it passes. The sample and description methods
 * support expression authoring: they offer the default call or each reference value with localized
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    [ReportingCategory( EnumReportingSystemVarCategory.DataProvider )]
    [ReportingSubCategory( EnumReportingSystemVarSubCategory.MeasurementValue )]
    [OrderPriority( 3000 )]
    [ReportHint( SystemVarMeasurementDataType.MeasurementValues )]
    [TextsFromResource]
    public class DeviationSystemVars
    {
        /// <summary>
        /// Both overloads of Deviation register under this name. The three-argument overload is
        /// marked as the default.
        /// </summary>
        public const string DeviationeName = "Qdb.Measurement.Deviation";

        /// <summary>
        /// Shared in the same way by the two DeviationForFirstCharacteristic overloads.
        /// </summary>
        public const string DeviationForFirstCharacteristicName = "Qdb.Measurement.DeviationForFirstCharacteristic";

        readonly IInspectionPlanService _InspectionPlanService;

        readonly IMeasurementService _MeasurementService;

        readonly IInstanceResolver _InstanceResolver;

        /// <summary>
        /// All three services are required, so a null argument throws at construction instead of
        /// failing later during evaluation.
        /// </summary>
        public DeviationSystemVars(IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, IInstanceResolver instanceResolver)
        {
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _InstanceResolver = instanceResolver  ?? throw new ArgumentNullException(nameof(instanceResolver));
        }

        [SysVarName( DeviationeName )]
        [DefaultOverload]
        [ExamplesMethod( nameof(GetDeviationSamples) )]
        [DescriptionMethod( nameof(CreateDescription) )]
        public object Deviation(CallingContext context, [DefValue(DeviationReferenceValue.NominalValue)] string referenceValueName, [DefValue(-1)] int? index)
        {
            // Element and provider are resolved on every call. The provider may come back null,
            // and ComputeValue handles that case.
            var element = CallingContextHelper.ExtractElement( context );
            var systemVarDataProvider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver , context);

            return ComputeValue(element, systemVarDataProvider, index, referenceValueName, false );
        }

        [SysVarName( DeviationeName )]
        [ExamplesMethod( nameof(GetDeviationSamples) )]
        [DescriptionMethod( nameof(CreateDescription) )]
        public object Deviation(CallingContext context, [DefValue(DeviationReferenceValue.NominalValue)] string referenceValueName)
        {
            // Passing default gives a null index (the default of int?), not the -1 declared by
            // DefValue on the three-argument overload.
            return Deviation(context, referenceValueName, default );
        }

        [SysVarName( DeviationForFirstCharacteristicName )]
        [DefaultOverload]
        [ExamplesMethod( nameof(GetDeviationSamples) )]
        [DescriptionMethod( nameof(CreateDescriptionForFirstCharacteristic) )]
        public object DeviationForFirstCharacteristic(CallingContext context, [DefValue(DeviationReferenceValue.NominalValue)] string referenceValueName, [DefValue(-1)] int? index)
        {
            var element = CallingContextHelper.ExtractElement( context );
            var systemVarDataProvider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver , context);

            // Identical to Deviation except that true is passed, which limits the lookup to the
            // first characteristic.
            return ComputeValue(element, systemVarDataProvider, index, referenceValueName, true );
        }

        [SysVarName( DeviationForFirstCharacteristicName )]
        [ExamplesMethod( nameof(GetDeviationSamples) )]
        [DescriptionMethod( nameof(CreateDescriptionForFirstCharacteristic) )]
        public object DeviationForFirstCharacteristic(CallingContext context, [DefValue(DeviationReferenceValue.NominalValue)] string referenceValueName)
        {
            return DeviationForFirstCharacteristic(context, referenceValueName, default);
        }

        private object ComputeValue(Element.Element element, ISystemVarDataProvider systemVarDataProvider, int? index, string referenceValueName, bool restrictToFirstCharacteristic)
        {
            // Without a data provider no measurement lookup is attempted and the variable
            // evaluates to null.
            if (systemVarDataProvider == null)
            {
                return null;
            }

            // The result of TryParse is ignored and matching is case-insensitive. An unparseable
            // name leaves referenceValue at the enum's zero value.
            Enum.TryParse(referenceValueName, true, out DeviationReferenceValue referenceValue);

            // The lambda captures the parsed reference value, so each measured value and its
            // entity are turned into a deviation inside the helper.
            return MeasurementValueHelper.GetMeasurementValueAttribute(_InspectionPlanService, _MeasurementService, element, systemVarDataProvider, restrictToFirstCharacteristic, index, 1, null, (value, entity) => GetDeviation(value, entity, referenceValue));
        }

        [DoNotGenerateSystemVariable]
        private static object GetDeviation(object value, IInspectionPlanEntity entity, DeviationReferenceValue referenceValue)
        {
            // Only double values produce a deviation. Null, text or any other type gives null.
            if (value is double doubleValue)
            {
                var referencePoint = GetReferencePoint(referenceValue, entity);
                if (referencePoint != null)
                {
                    // Example: measured 10.3 with nominal 10.0 gives about 0.3; with a MidTol of
                    // 10.05 it gives about 0.25.
                    return doubleValue - referencePoint.Value;
                }
            }

            return null;
        }

        private static double? GetReferencePoint(DeviationReferenceValue referenceValue, IInspectionPlanEntity entity)
        {
            switch (referenceValue)
            {
                case DeviationReferenceValue.NominalValue:
                    // If GetNominal returns null, GetDeviation returns null instead of
                    // subtracting.
                    return entity.GetNominal();

                case DeviationReferenceValue.MiddleOfTolerance:
                    // A missing entity or missing tolerances give null, so the deviation becomes
                    // null.
                    return entity?.GetTolerances()?.MidTol;

                default:
                    // Any value other than these two cases throws instead of yielding null.
                    throw new ArgumentOutOfRangeException(nameof(referenceValue), referenceValue, null);
            }
        }

        [DoNotGenerateSystemVariable]
        public SystemVarSampleValue[] GetDeviationSamples(FreeCallContext context, int parameterIndex)
        {
            var result = new List<SystemVarSampleValue>();

            var systemVariable = context.CurrentSystemVar;
            // Every sample produced here uses this same priority.
            var priority = SystemVarOrderAttribute.Priority3000;

            switch (parameterIndex)
            {
                // -1 means a sample for the whole call. Any other parameter index, including the
                // index parameter, matches no case and returns an empty array.
                case -1: //the whole function
                    var defaulDevSampleValue = GenerateSystemVariableCall(systemVariable, priority);
                    result.Add(defaulDevSampleValue);
                    break;

                case 0: //the reference value name
                    var referenceValueSamples = GenerateDeviationReferenceValueList(priority);
                    result.AddRange(referenceValueSamples);
                    break;
            }

            return result.ToArray();
        }

        private IEnumerable<SystemVarSampleValue> GenerateDeviationReferenceValueList(SystemVarOrderAttribute priority)
        {
            var result = new List<SystemVarSampleValue>();

            // Enum.GetValues returns every declared member, ordered by underlying value, so each
            // reference value gets its own sample.
            var enumValues = Enum.GetValues(typeof(DeviationReferenceValue)).Cast<DeviationReferenceValue>();

            foreach (var enumValue in enumValues)
            {
                var description = GetDeviationReferenceValueDescription(enumValue);

                // The member name is wrapped in double quotes, for example "NominalValue", so that
                // it is inserted as a string-literal argument that ComputeValue can parse.
                result.Add(new SystemVarSampleValue(
                        $@"""{enumValue}""",
                        description,
                        null,
                        priority)
                    );
            }

            return result;
        }

        private SystemVarSampleValue GenerateSystemVariableCall(SystemVar variable, SystemVarOrderAttribute priority)
        {
            // The call text is built from the variable's default parameter values, and the
            // variable's title serves as its description.
            var defaultParameters = variable.GetDefaultParameterValues();
            var description = variable.Title;           

            var call = SystemExpressionEngine.GenerateCall(variable, defaultParameters);

            return new SystemVarSampleValue(call, description, null, priority );
        }

        [DoNotGenerateSystemVariable]
        public string CreateDescription(FreeCallContext context, object[] arguments)
        {
            // Both variables read the same Deviation.Title resource key.
            return ResourceHelper.Get<DeviationSystemVars>( nameof(Deviation) + ".Title" );
        }

        [DoNotGenerateSystemVariable]
        public string CreateDescriptionForFirstCharacteristic(FreeCallContext context, object[] arguments)
        {
            // The first-characteristic text is the Deviation title plus a parenthesized suffix
            // taken from MeasurementValueAttributeSystemVars resources.
            return ResourceHelper.Get<DeviationSystemVars>( nameof(Deviation) + ".Title" ) + " (" + ResourceHelper.Get<MeasurementValueAttributeSystemVars>("ForFirstCharacteristic") + ")";
        }

        private static string GetDeviationReferenceValueDescription(DeviationReferenceValue value)
        {
            // The converter supplies the localized display text for the enum member, not its raw
            // name.
            var converter = new LocalizableEnumConverter(typeof(DeviationReferenceValue));
            return converter.ConvertToString(value);
        }
    }
}

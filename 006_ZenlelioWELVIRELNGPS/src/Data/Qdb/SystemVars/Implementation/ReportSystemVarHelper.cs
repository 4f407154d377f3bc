/*
 * Helpers for report system variables: one builds a readable description from attribute-key
 * arguments, and the other decides which kind of measurement data a variable needs from a data
 * binding source. The description resolves arguments[0] as the part key and arguments[2] as the
 * characteristic key, through the configuration or through fallback resource names. The data type
 * comes from a consumer variable's request or from the Tag hint set by ReportHintAttribute, and
 * the conditional choice depends on the source's filters.
 */
using System;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    public static class ReportSystemVarHelper
    {
        /// <summary>
        /// Returns null for missing or empty arguments or a missing configuration. arguments[1] is
        /// never read, so one or two arguments give the part text alone and three or more give
        /// "part - characteristic". Convert.ToUInt16 throws for values outside 0 to 65535.
        /// </summary>
        public static string CreateDescription(IInspectionPlanLookupService inspectionPlanService, object[] arguments)
        {
            if (arguments == null || arguments.IsEmpty() || inspectionPlanService?.Configuration == null)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder();

            // Part
            ushort partAttributeKey = Convert.ToUInt16(arguments[0]);
            builder.Append(GetAttributeKeyDescription(inspectionPlanService, partAttributeKey));

            if (arguments.Length <= 2)
            {
                return builder.ToString();
            }

            // Characteristic
            ushort characteristicAttributeKey = Convert.ToUInt16(arguments[2]);
            builder.Append(" - ");
            builder.Append(GetAttributeKeyDescription(inspectionPlanService, characteristicAttributeKey));

            return builder.ToString();
        }

        private static string GetAttributeKeyDescription(IInspectionPlanLookupService inspectionPlanService, ushort key)
        {
            // A description from the configuration takes precedence over the fallback names below.
            AbstractAttributeDefinition partAttributeDefinition = inspectionPlanService.Configuration?.GetDefinition(key);
            if (partAttributeDefinition != null)
            {
                return partAttributeDefinition.Description;
            }

            // Only keys 1002 and 2002 have fallback resource names; any other unknown key gives an
            // empty string, so a description can come out as " - " with empty sides.
            switch (key)
            {
                case 1002:
                    return ResourceHelper.Get(typeof(DataProvider), "PartName");
                case 2002:
                    return ResourceHelper.Get(typeof(DataProvider), "CharacteristicName");
            }

            return "";
        }

        /// <summary>
        /// Returns None without a binding source, when the variable gives no hint, or when the hint
        /// does not select values.
        /// </summary>
        public static MeasurementDataType GetMeasurementDataType(SystemVar systemVar, IDataBindingSource dataBindingSource)
        {
            if (dataBindingSource == null)
            {
                return MeasurementDataType.None;
            }

            SystemVarMeasurementDataType? reportingMeasurementDataType = null;

            // A consumer variable's own request takes precedence over any hint container in Tag.
            if (systemVar is IMeasurementDataConsumerSystemVar consumerSystemVar)
            {
                reportingMeasurementDataType = consumerSystemVar.RequestMeasurementDataType;
            }
            else if (systemVar.Tag is SystemVarReportHintsContainer container)
            {
                reportingMeasurementDataType = container.MeasurementDataType;
            }

            MeasurementDataType type = MeasurementDataType.None;

            if (reportingMeasurementDataType != null)
            {
                switch (reportingMeasurementDataType.Value)
                {
                    case SystemVarMeasurementDataType.Measurements:
                        type = MeasurementDataType.Measurements;
                        break;
                    case SystemVarMeasurementDataType.MeasurementValues:
                        type = MeasurementDataType.MeasurementValues;
                        break;
                    // MeasurementValues are chosen only when a characteristic or value filter is
                    // present or a characteristic comparer is set; otherwise the type stays None.
                    case SystemVarMeasurementDataType.MeasurementValuesIfFiltered:
                        if (dataBindingSource.GetPlotDataFilters().Any(f => f.FilterType == PlotDataFilterType.Characteristic || f.FilterType == PlotDataFilterType.Value)
                         || dataBindingSource.GetCharacteristicComparer() != null)
                        {
                            type = MeasurementDataType.MeasurementValues;
                        }

                        break;
                }
            }

            return type;
        }
    }
}

/*
 * Defines eleven predefined report subcategories with localized names and a priority each, and
 * maps the matching enum values onto them. The priorities are Part 10, Characteristic 9,
 * Measurement 8, MeasurementValue 7, Statistic 6, AdditionalData 5, SearchCriteria 4 and Misc 1,
 * while ReferenceMeasurement, Kpi and ControlChart share 0. Names are resolved once, when the type
 * is initialized.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    public static class ReportingSystemVarSubCategories
    {
        public static SystemVarCategory MeasurementValue = new SystemVarCategory("MeasurementValue", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "MeasurementValue"), 7);
        public static SystemVarCategory Part = new SystemVarCategory("Part", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "Part"), 10);
        public static SystemVarCategory Characteristic = new SystemVarCategory("Characteristic", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "Characteristic"), 9);
        public static SystemVarCategory Measurement = new SystemVarCategory("Measurement", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "Measurement"), 8);
        public static SystemVarCategory Statistic = new SystemVarCategory("Statistic", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "Statistic"), 6);
        public static SystemVarCategory AdditionalData = new SystemVarCategory("AdditionalData", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "AdditionalData"), 5);
        /// <summary>
        /// The key and the resource name here are "MeasurementSelection", not the field name, so
        /// this category's key differs from its field and enum member.
        /// </summary>
        public static SystemVarCategory SearchCriteria = new SystemVarCategory("MeasurementSelection", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "MeasurementSelection"), 4);
        /// <summary>
        /// This and the next two entries share priority 0, so priority alone does not tell them
        /// apart.
        /// </summary>
        public static SystemVarCategory ReferenceMeasurement = new SystemVarCategory("ReferenceMeasurement", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "ReferenceMeasurement"), 0);
        public static SystemVarCategory Kpi = new SystemVarCategory("Kpi", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "Kpi"), 0);
        public static SystemVarCategory ControlChart = new SystemVarCategory("ControlChart", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "ControlChart"), 0);
        public static SystemVarCategory Misc = new SystemVarCategory("Misc", ResourceHelper.Get(typeof(ReportingSystemVarSubCategories), "Misc"), 1);

        /// <summary>
        /// Must stay below the fields, because static initializers run in textual order; declared
        /// above them, it would store nulls. The public fields are not readonly, and reassigning
        /// one does not update this map.
        /// </summary>
        private static readonly Dictionary<EnumReportingSystemVarSubCategory, SystemVarCategory> _Map = new Dictionary<EnumReportingSystemVarSubCategory, SystemVarCategory>()
        {
            {
                EnumReportingSystemVarSubCategory.MeasurementValue, MeasurementValue
            }, {
                EnumReportingSystemVarSubCategory.Part, Part
            }, {
                EnumReportingSystemVarSubCategory.Characteristic, Characteristic
            }, {
                EnumReportingSystemVarSubCategory.Measurement, Measurement
            }, {
                EnumReportingSystemVarSubCategory.Statistic, Statistic
            }, {
                EnumReportingSystemVarSubCategory.AdditionalData, AdditionalData
            }, {
                EnumReportingSystemVarSubCategory.SearchCriteria, SearchCriteria
            }, {
                EnumReportingSystemVarSubCategory.ReferenceMeasurement, ReferenceMeasurement
            }, {
                EnumReportingSystemVarSubCategory.Kpi, Kpi
            }, {
                EnumReportingSystemVarSubCategory.ControlChart, ControlChart
            }, {
                EnumReportingSystemVarSubCategory.Misc, Misc
            }
        };

        /// <summary>
        /// Returns null for an enum value without an entry.
        /// </summary>
        public static SystemVarCategory GetCategory(EnumReportingSystemVarSubCategory enumCat)
        {
            SystemVarCategory category;
            return _Map.TryGetValue(enumCat, out category) ? category : null;
        }
    }
}

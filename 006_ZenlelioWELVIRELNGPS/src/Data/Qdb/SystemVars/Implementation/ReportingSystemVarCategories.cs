/*
 * Defines three predefined top-level report categories with localized names and priorities
 * (DataProvider 6100, Statistics 5200, Localization 5100) and maps the matching enum values onto
 * them.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    public static class ReportingSystemVarCategories
    {
        public static SystemVarCategory DataProvider = new SystemVarCategory("DataProvider", ResourceHelper.Get(typeof(ReportingSystemVarCategories), "DataProvider"), 6100);
        public static SystemVarCategory Statistics = new SystemVarCategory("Statistics", ResourceHelper.Get(typeof(ReportingSystemVarCategories), "Statistics"), 5200);
        public static SystemVarCategory Localization = new SystemVarCategory("Localization", ResourceHelper.Get(typeof(ReportingSystemVarCategories), "Localization"), 5100);

        /// <summary>
        /// Must stay below the fields, because static initializers run in textual order; declared
        /// above them, it would store nulls. Reassigning a field later does not change the map.
        /// </summary>
        private static readonly Dictionary<EnumReportingSystemVarCategory, SystemVarCategory> _Map = new Dictionary<EnumReportingSystemVarCategory, SystemVarCategory>()
        {
            {
                EnumReportingSystemVarCategory.DataProvider, DataProvider
            }, {
                EnumReportingSystemVarCategory.Statistics, Statistics
            }, {
                EnumReportingSystemVarCategory.Localization, Localization
            }
        };

        /// <summary>
        /// Returns null for an enum value without an entry.
        /// </summary>
        public static SystemVarCategory GetCategory(EnumReportingSystemVarCategory enumCat)
        {
            SystemVarCategory category;
            return _Map.TryGetValue(enumCat, out category) ? category : null;
        }
    }
}

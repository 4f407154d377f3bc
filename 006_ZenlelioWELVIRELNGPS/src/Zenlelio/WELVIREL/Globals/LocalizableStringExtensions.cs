using System;
using System.Threading;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.SystemVariables;

namespace Zenlelio.WELVIREL.Globals
{
    /// <summary>
    /// Offers methods for localizable strings to handle embedded quiery expressions within the text.
    /// </summary>
    public static class LocalizableStringExtensions
    {
        /// <summary>
        /// Built once on first use, even under concurrent access, and shared by all
        /// report-attribute lookups. It combines the report attribute variables with the standard
        /// set.
        /// </summary>
        private static readonly Lazy<CompoundSystemVarCollection> SystemVars = new Lazy<CompoundSystemVarCollection>(() => new CompoundSystemVarCollection(new ReportAttributesSystemVars(), SystemVarCollectionHelper.CreateStandardCollection()), LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Gets the localized report display name.
        /// </summary>
        /// <param name="reportAttributes">The report attributes.</param>
        /// <returns>The localized report display name.</returns>
        public static string GetLocalizedReportDisplayName(this NGPS.ReportAttributes reportAttributes)
        {
            // The text is first evaluated as an expression, and the result then goes through
            // ReportLocalization.
            return ReportLocalization.ResolveLocalizedString(GetLocalizedString(reportAttributes.DisplayName, SystemVars.Value, reportAttributes));
        }

        /// <summary>
        /// Gets the localized report description.
        /// </summary>
        /// <param name="reportAttributes">The report attributes.</param>
        /// <returns>The localized report description.</returns>
        public static string GetLocalizedReportDescription(this NGPS.ReportAttributes reportAttributes)
        {
            return ReportLocalization.ResolveLocalizedString(GetLocalizedString(reportAttributes.Description, SystemVars.Value, reportAttributes));
        }

        /// <summary>
        /// Gets the localized page description with attributes.
        /// </summary>
        /// <param name="reportAttributes">The report attributes.</param>
        /// <param name="pageDescription">The page description.</param>
        /// <returns>The localized page description with attributes.</returns>
        public static string GetLocalizedPageDescriptionWithAttributes(this NGPS.ReportAttributes reportAttributes, string pageDescription)
        {
            return ReportLocalization.ResolveLocalizedString(GetLocalizedString(pageDescription, SystemVars.Value, reportAttributes));
        }

        /// <summary>
        /// Gets the localized page description.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>The localized page description.</returns>
        public static string GetLocalizedPageDescription(this NGPS.Page page)
        {
            // A null page, or a page without a report, yields an empty string passed to
            // ResolveLocalizedString instead of an exception.
            return ReportLocalization.ResolveLocalizedString(page?.Report != null ?
                GetLocalizedString(page.PageDescription, page.Report.SystemInformation, page) : string.Empty);
        }

        /// <summary>
        /// Gets the localized page group description.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>The localized page group description.</returns>
        public static string GetLocalizedPageGroupDescription(this NGPS.Page page)
        {
            // Same null handling as the page description, applied to the page group text.
            return ReportLocalization.ResolveLocalizedString(page?.Report != null ? GetLocalizedString(page.Group, page.Report.SystemInformation, page) : string.Empty);
        }

        /// <summary>
        /// Gets the localized string.
        /// </summary>
        /// <param name="value">The localized value string.</param>
        /// <param name="variables">The system variables.</param>
        /// <param name="reportAttributes">The report attributes.</param>
        /// <returns>The localized string.</returns>
        private static string GetLocalizedString(string value, ISystemVarCollection variables, NGPS.ReportAttributes reportAttributes)
        {
            try
            {
                // The parse output parameter is not needed; only the evaluated result is used.
                object result = SystemExpressionEngine.ThreadInstance.ParseAndEval(variables, new PiWebSystemVarUserData(reportAttributes), value, out _);

                // A null result falls back to the raw text.
                return result != null ? Convert.ToString(result) : value;
            }

            catch
            {
                // Any parse or evaluation failure also returns the raw text, so a faulty
                // expression never keeps the name or description from showing.
                return value;
            }
        }

        /// <summary>
        /// Gets the localized string.
        /// </summary>
        /// <param name="value">The localized value string.</param>
        /// <param name="variables">The system variables.</param>
        /// <param name="page">The page.</param>
        /// <returns>The localized string.</returns>
        public static string GetLocalizedString(this string value, ISystemVarCollection variables, NGPS.Page page)
        {
            try
            {
                // Same as the report overload, but evaluated against the page and the variables
                // supplied by the caller.
                object result = SystemExpressionEngine.ThreadInstance.ParseAndEval(variables, new PiWebSystemVarUserData(page), value, out _);

                return result != null ? Convert.ToString(result) : value;
            }

            catch
            {
                return value;
            }
        }
    }
}

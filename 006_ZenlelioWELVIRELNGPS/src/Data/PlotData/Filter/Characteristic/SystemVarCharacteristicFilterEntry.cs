/*
 * Keeps or drops a characteristic by evaluating a system-variable expression over that
 * characteristic's measurements and comparing the numeric result with a target value. Setup or
 * deserialization stores the expression, the compare mode and the target. IsValid evaluates the
 * expression through the thread's SystemExpressionEngine against the report's system variable
 * collection, converts the result to double and applies the compare mode. GetName builds a display
 * label from the same three values. Equality, hashing and XML serialization cover these values
 * plus whatever the base entry contributes.
 */
using System;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic
{
    /// <summary>Represents a filter-entry for system variables.</summary>
    public sealed class SystemVarCharacteristicFilterEntry : CharacteristicFilterEntry, IEquatable<SystemVarCharacteristicFilterEntry>
    {
        #region Fields

        /// <summary>
        /// Public list of expression strings for callers; Setup stores any expression and does not
        /// check it against this list.
        /// </summary>
        public static readonly string[] SupportedSystemVars = new[] { "${Qdb.Measurement.ValuesOkPercent}", "${Qdb.Measurement.ValuesWarnPercent}", "${Qdb.Measurement.ValuesErrorPercent}" };

        /// <summary>
        /// Serves both GetName, which resolves titles, and IsValid, which evaluates expressions;
        /// the constructor rejects null, so it is never null afterwards.
        /// </summary>
        private readonly ISystemVarCollection _ReportSystemVarCollection;

        #endregion

        /// <summary>
        /// Stays GreaterThan until Setup or deserialization replaces it.
        /// </summary>
        public StatisticalValueCompareMode CompareMode { get; set; } = StatisticalValueCompareMode.GreaterThan;

        public SystemVarCharacteristicFilterEntry(ISystemVarCollection reportSystemVarCollection)
        {
            _ReportSystemVarCollection = reportSystemVarCollection ?? throw new ArgumentNullException(nameof(reportSystemVarCollection));
        }

        #region Properties

        /// <summary>Gets the System variable.</summary>
        public string SystemVar { get; private set; }

        /// <summary>Gets the target value.</summary>
        public double TargetValue { get; set; }

        #endregion

        #region Public Methods

        /// <summary>Setups the specified comparison want.</summary>
        /// <param name="systemVar"></param>
        /// <param name="compareMode">The comparer.</param>
        /// <param name="targetValue">The percentage.</param>
        public SystemVarCharacteristicFilterEntry Setup(string systemVar, StatisticalValueCompareMode compareMode, double targetValue)
        {
            // The values are stored without any checks and the method returns this, so a call can
            // be chained directly after construction.
            SystemVar = systemVar;
            TargetValue = targetValue;
            CompareMode = compareMode;
            return this;
        }

        /// <summary>Gets the name.</summary>
        /// <returns>Name.</returns>
        public override string GetName()
        {
            // The parts are joined with no separators, e.g. a title, then the localized mode text,
            // then TargetValue 95.5, which Append formats in the current culture as "95.5" or
            // "95,5".
            var name = new StringBuilder();

            name.Append(GetVariableDescription(_ReportSystemVarCollection, SystemVar));
            name.Append(new LocalizableEnumConverter(typeof(StatisticalValueCompareMode)).ConvertToString(CompareMode));
            name.Append(TargetValue);

            return name.ToString();
        }

        public static string GetVariableDescription(ISystemVarCollection reportSystemVariables, string systemVar)
        {
            try
            {
                // Returns the title of the top-level variable found in the expression, or null
                // when the extraction returns null; any exception falls through to the empty
                // string below.
                return SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariable(systemVar, reportSystemVariables)?.Title;
            }
            catch
            {
                // ignored
            }

            return string.Empty;
        }

        /// <summary>Determines whether the specified characteristic is valid.</summary>
        /// <param name="measurementViewCollection">The measurement view collection.</param>
        /// <param name="characteristic">The characteristic.</param>
        /// <returns>If the specified characteristic is valid <c>true</c>; otherwise <c>false</c>.</returns>
        public override bool IsValid(IMeasurementViewCollection measurementViewCollection, IInspectionPlanEntity characteristic)
        {
            // Missing inputs never pass the filter.
            if (measurementViewCollection == null
             || characteristic == null)
            {
                return false;
            }

            try
            {
                // Wraps the single characteristic together with the measurements so that the
                // expression is evaluated for this characteristic alone.
                var userData = new MeasurementDataUserData(new[] { characteristic }, measurementViewCollection);
                // Parsing and conversion both use the current culture; if the result cannot be
                // converted to double, the method skips the comparison and returns false.
                if (SystemExpressionEngine.ThreadInstance.ParseAndEval(_ReportSystemVarCollection, new PiWebSystemVarUserData(userData), this.SystemVar, new FormatInformations(formatProvider: System.Globalization.CultureInfo.CurrentCulture), out SystemVar sysVar).TryConvertValue(SystemVarDataType.Double, new FormatInformations(formatProvider: System.Globalization.CultureInfo.CurrentCulture), out var wertanteil))
                {
                    double compareValue = (double)wertanteil;

                    // Example: an evaluated value of 97.2 with GreaterThan and TargetValue 95
                    // returns true, and with LessThanOrEqual it returns false; a mode with no case
                    // here falls through to false.
                    switch (this.CompareMode)
                    {
                        case StatisticalValueCompareMode.LessThan:
                            {
                                return compareValue.IsLessThan(TargetValue);
                            }
                        case StatisticalValueCompareMode.GreaterThan:
                            {
                                return compareValue.IsGreaterThan(TargetValue);
                            }
                        case StatisticalValueCompareMode.LessThanOrEqual:
                            {
                                return compareValue.IsLessThanOrEqualTo(TargetValue);
                            }
                        case StatisticalValueCompareMode.GreaterThanOrEqual:
                            {
                                return compareValue.IsGreaterThanOrEqualTo(TargetValue);
                            }
                        case StatisticalValueCompareMode.Equal:
                            {
                                return compareValue.IsEqualTo(TargetValue);
                            }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Reached on failed conversion, on a compare mode with no case, or when parsing or
            // evaluation throws.
            return false;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SystemVarCharacteristicFilterEntry);
        }

        public override int GetHashCode()
        {
            // Combines the base hash with each of the three fields by XOR, and uses 0 for a null
            // SystemVar.
            return base.GetHashCode()
                 ^ (SystemVar?.GetHashCode() ?? 0)
                 ^ this.CompareMode.GetHashCode()
                 ^ this.TargetValue.GetHashCode();
        }

        #endregion

        #region Serialization

        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // A null or empty SystemVar writes no element, so deserializing that node leaves
            // SystemVar null.
            if (!string.IsNullOrEmpty(SystemVar))
            {
                node.WriteStringElement("SystemVar", SystemVar);
            }

            // CompareMode and TargetValue are always written, even when they still hold their
            // defaults.
            node.WriteEnumElement("CompareMode", this.CompareMode);
            node.WriteDoubleElement("TargetValue", TargetValue);
        }

        public override bool Deserialize(IReadableNode node)
        {
            // The base class reads the node first; true means it has already handled the element.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "SystemVar":
                    {
                        // Passes the stored text and the node's version to
                        // SystemVarConverter.UpdateExpression and keeps its result rather than the
                        // raw text.
                        SystemVar = SystemVarConverter.UpdateExpression(node.ReadStringElement(), node.Version);
                        return true;
                    }
                case "CompareMode":
                    {
                        this.CompareMode = node.ReadEnumElement<StatisticalValueCompareMode>();
                        return true;
                    }
                case "TargetValue":
                    {
                        TargetValue = node.ReadDoubleElement();
                        return true;
                    }
            }

            // Unknown element names return false so that the caller can deal with them.
            return false;
        }

        #endregion

        /// <summary>
        /// Compares SystemVar as strings by value and TargetValue through IsEqualTo, in addition to
        /// the base entry's equality.
        /// </summary>
        public bool Equals(SystemVarCharacteristicFilterEntry other)
        {
            if (other == null)
                return false;

            return base.Equals(other)
                && this.SystemVar == other.SystemVar
                && this.TargetValue.IsEqualTo(other.TargetValue)
                && this.CompareMode == other.CompareMode;
        }
    }
}

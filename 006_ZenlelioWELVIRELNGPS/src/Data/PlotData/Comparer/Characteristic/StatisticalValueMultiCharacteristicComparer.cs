/*
 * Gives each inspection plan entity the result of a chosen statistical function over its measured
 * values, for sorting or filtering characteristics. Function selects the statistic; while it is
 * unset, CalcValue yields null and GetName shows an unknown label. Serialized data either names
 * the function directly or, in older data, stores a numeric key. Deserialize converts that key and
 * keeps the raw number in LegacyKey for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.Statistics;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic
{
    /// <summary>
    /// Comparer to check the value of an statistical operation
    /// </summary>
    public class StatisticalValueMultiCharacteristicComparer : MultiCharacteristicComparer
    {
        /// <summary>
        /// Creates an instance of <see cref="StatisticalValueMultiCharacteristicComparer"/>
        /// </summary>
        public StatisticalValueMultiCharacteristicComparer()
        {
            // Null means no statistic is chosen, so CalcValue returns null until Function is set
            // or deserialized.
            Function = null;
        }

        /// <summary>
        /// Represents the <see cref="StatisticsFunctionKey"/> of the <see cref="StatisticalValueMultiCharacteristicComparer"/>
        /// </summary>
        public StatisticsFunctionKey? Function { get; set; }

        /// <summary>
        /// Represents the legacy statistics key of the <see cref="StatisticalValueMultiCharacteristicComparer"/>, read from older serialized data
        /// </summary>
        public int? LegacyKey { get; private set; }

        /// <inheritdoc />
        public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService)
        {
            var converter = new LocalizableEnumConverter(typeof(StatisticsFunctionKey));

            try
            {
                // Function.Value throws when Function is null, and the conversion may also fail;
                // in either case the catch supplies a fallback name.
                return PiWeb.Common.Localization.ResourceHelper.Format<MultiCharacteristicComparer>("StatisticFilter", converter.ConvertToString(Function.Value));
            }
            catch
            {
                // Shows the raw legacy key in parentheses when one was read; key 5 gives "unknown
                // ( 5 )", and no key gives just "unknown".
                return PiWeb.Common.Localization.ResourceHelper.Format<MultiCharacteristicComparer>("StatisticFilter", "unknown" + (LegacyKey.HasValue ? " ( " + LegacyKey.Value + " )" : ""));
            }
        }

        /// <inheritdoc />
        protected override object CalcValue(IInspectionPlanEntity entity)
        {
            if (entity == null || !Function.HasValue || SettingsService == null)
            {
                return null;
            }

            // Materialised once, so the helper receives this entity's values from the current
            // measurements as an array.
            var measurementValues = MeasurementDataHelper.GetMeasurementValues(GetMeasurements(), entity).ToArray();

            // The entity is passed as a one-element set, so the statistic covers this single
            // characteristic only.
            return StatisticCalculationHelper.CalculateStatisticalDoubleValue(Function.Value, new[] { entity }, measurementValues, SettingsService);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (!(obj is StatisticalValueMultiCharacteristicComparer comp))
            {
                return false;
            }

            // LegacyKey takes no part in equality; only the base state and Function are compared.
            return base.Equals(obj) && Function == comp.Function;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // A null Function contributes 0, so the hash then equals the base hash.
            return base.GetHashCode() ^ (Function?.GetHashCode() ?? 0);
        }

        /// <inheritdoc />
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // An unset Function writes nothing, and LegacyKey is never written, so resaved data
            // carries only the "Function" element.
            if (Function.HasValue)
            {
                node.WriteEnumElement("Function", Function.Value);
            }
        }

        /// <inheritdoc />
        public override bool Deserialize(IReadableNode node)
        {
            bool wasDeserialized = base.Deserialize(node);
            if (wasDeserialized)
            {
                return true;
            }

            switch (node.Name)
            {
                case "Key":
                    LegacyKey = node.ReadIntegerElement();
                    try
                    {
                        // If the legacy key has no matching function key, the comparer keeps the
                        // raw key and Function becomes null.
                        Function = StatisticsEvaluation.KValueToFunctionKey(LegacyKey.Value);
                    }
                    catch
                    {
                        Function = null;
                    }
                    // Falls through to the final return, so the element counts as read even when
                    // the conversion failed.
                    break;
                case "Function":
                    Function = node.ReadEnumElement<StatisticsFunctionKey>();
                    return true;
                default:
                    return false;
            }

            return true;
        }
    }
}

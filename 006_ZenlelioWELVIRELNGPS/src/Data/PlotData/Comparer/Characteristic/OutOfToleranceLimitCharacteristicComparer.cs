/*
 * Counts, for each inspection plan entity, how many measured values lie outside a chosen tolerance
 * limit, so that characteristics can be sorted or filtered by that count. Setup picks the
 * monitored limit, which starts at the control limit. CalcValue is called through the base
 * comparer and reads the measurements, lookup service and settings from it. Aggregated
 * measurements, attributive characteristics and ordinary variable characteristics each take their
 * own counting path. Older serialized data that stores a page status flag instead of a limit is
 * only read, and ConvertTo62 must then be called with the tolerance configuration to turn that
 * flag into a Limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic
{
    /// <summary>
    /// Comparer to count the values of a characteristic which are out of a tolerance limit
    /// </summary>
    public class OutOfToleranceLimitCharacteristicComparer : MultiCharacteristicComparer
    {
        /// <summary>
        /// Used only for the limit's display name; CalcValue reads the base class SettingsService
        /// instead.
        /// </summary>
        private readonly ISettingsService _SettingsService;
        /// <summary>
        /// Set only when older serialized data is read, then consumed and cleared by ConvertTo62.
        /// </summary>
        private PageStatusFlag? _PageStatusFlag;

        /// <summary>
        /// Creates an instance of the <see cref="OutOfToleranceLimitCharacteristicComparer"/>
        /// </summary>
        public OutOfToleranceLimitCharacteristicComparer(ISettingsService settingsService)
        {
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            Limit = WellKnownToleranceLimits.ControlLimit;
        }

        /// <summary>
        /// Limit, for which characteristics are out of limit
        /// </summary>
        public WellKnownToleranceLimits Limit { get; private set; }

        /// <summary>
        /// Sets the <see cref="Limit"/> of this comparer to the desired limit
        /// </summary>
        /// <param name="limit">The <see cref="WellKnownToleranceLimits"/> limit which should be monitored with this comparer</param>
        public OutOfToleranceLimitCharacteristicComparer Setup(WellKnownToleranceLimits limit)
        {
            Limit = limit;
            // Returns the same instance so creation and setup can be chained in one expression.
            return this;
        }

        /// <inheritdoc />
        public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService)
        {
            return PiWeb.Common.Localization.ResourceHelper.Format<MultiCharacteristicComparer>("OutOfLimit", GetLimitDescription());
        }

        /// <summary>
        /// Returns the name of the ToleranceLimit currently monitored by this comparer
        /// </summary>
        /// <returns>Name of the ToleranceLimits</returns>
        public string GetLimitDescription()
        {
            // Looks up the configured entry for the current Limit; its Name is the text that
            // GetName inserts into the localized "OutOfLimit" string.
            return _SettingsService.ToleranceLimitsConfiguration[Limit].Name;
        }

        /// <inheritdoc />
        protected override object CalcValue(IInspectionPlanEntity entity)
        {
            // Without any of these inputs no count can be formed, so the result is null rather
            // than zero.
            if (entity == null || MeasurementViewCollection is null || InspectionPlanLookupService is null || SettingsService is null)
            {
                return null;
            }

            var toleranceLimitsConfiguration = SettingsService.ToleranceLimitsConfiguration;

            if (MeasurementViewCollection.HasAggregatedMeasurements)
            {
                // Aggregated values carry only out-of-warning and out-of-tolerance counts, so only
                // the yellow and red range limits can be answered. Yellow sums both counts and red
                // uses only the OOT count; an aggregate with 3 OOW and 2 OOT gives 5 for yellow
                // and 2 for red.
                if (Limit == toleranceLimitsConfiguration.YellowRangeLimit || Limit == toleranceLimitsConfiguration.RedRangeLimit)
                {
                    return GetMeasurements()
                           .SelectMany(m => m[entity.Uuid])
                           .Select(v => Limit == toleranceLimitsConfiguration.YellowRangeLimit
                                            ? MeasurementAggregationHelper.GetAggregatedOOWCount(v) + MeasurementAggregationHelper.GetAggregatedOOTCount(v)
                                            : MeasurementAggregationHelper.GetAggregatedOOTCount(v))
                           .Sum();
                }

                // No other limit has an aggregated counterpart, so the result is null.
                return null;
            }

            // Attributive values get no numeric limit test. Each value is mapped to its status
            // color and that color to a tolerance limit, and the value counts when that limit is
            // at or above Limit in the enum's order.
            if (entity.GetCharacteristicType() == PiWeb.Api.Common.Data.WellKnownCatalogEntries.Characteristic.Type.Attributive)
            {
                return GetMeasurements()
                    .SelectMany(m => m[entity.Uuid])
                    .Select(v => PageStatusHelper.GetStatusColor(v.Characteristic, InspectionPlanLookupService.Catalogs, toleranceLimitsConfiguration, v.Value))
                    .Count(s => s.PageStatusToToleranceLimit(toleranceLimitsConfiguration) >= Limit);
            }

            // For variable characteristics, null entries and entries without a numeric value are
            // skipped, and the rest are tested against the characteristic's own bound for Limit.
            return GetMeasurements()
                   .SelectMany(m => m[entity.Uuid])
                   .Where(v => v != null && v.Value.HasValue)
                   .Where(v => LimitAlgorithms.ValueIsOutOfLimit(v.Value.Value, v.Characteristic.GetLimit(Limit, toleranceLimitsConfiguration)))
                   .Count();
        }

        /// <inheritdoc />
        public void ConvertTo62(ToleranceLimitsConfiguration toleranceLimitsConfiguration)
        {
            // Only data that carried a legacy page status flag needs converting; otherwise Limit
            // keeps its deserialized or set value.
            if (!_PageStatusFlag.HasValue)
            {
                return;
            }

            // A Warning flag maps to the yellow range limit, and every other flag maps to the red
            // range limit.
            Limit = toleranceLimitsConfiguration.RedRangeLimit;
            if (_PageStatusFlag == PageStatusFlag.Warning)
            {
                Limit = toleranceLimitsConfiguration.YellowRangeLimit;
            }

            // Cleared so that a second call leaves Limit unchanged.
            _PageStatusFlag = null;
        }

        /// <inheritdoc />
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);
            // Only Limit is written, so resaved data no longer carries the legacy flag.
            node.WriteEnumElement("Limit", Limit);
        }

        /// <inheritdoc />
        public override bool Deserialize(IReadableNode node)
        {
            // Elements that the base class recognises take precedence, and only the remaining ones
            // reach the switch.
            bool wasDeserialized = base.Deserialize(node);
            if (wasDeserialized)
            {
                return true;
            }

            switch (node.Name)
            {
                case "Limit":
                    Limit = node.ReadEnumElement<WellKnownToleranceLimits>();
                    return true;
                case "PageStatusFlag":
                    // The flag is only stored here, and Limit is not changed until ConvertTo62
                    // runs.
                    _PageStatusFlag = node.ReadEnumElement<PageStatusFlag>();
                    return true;
                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Two comparers that differ only in Limit are unequal, which matches the hash below
            // that also mixes in Limit.
            return base.Equals(obj) && obj is OutOfToleranceLimitCharacteristicComparer comparer && Limit == comparer.Limit;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Limit.GetHashCode();
        }
    }
}

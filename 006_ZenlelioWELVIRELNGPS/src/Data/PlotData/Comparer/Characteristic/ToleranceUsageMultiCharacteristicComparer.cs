/*
 * Gives each inspection plan entity the largest absolute control limit usage found among its
 * measured values, so that characteristics can be ordered by how far they use their tolerance.
 */
using System;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic
{
    /// <summary>
    /// Comparer to allow sorting by the tolerance usage a specific value has been used with, with GetLimitUsage
    /// </summary>
    public class ToleranceUsageMultiCharacteristicComparer : MultiCharacteristicComparer
    {
        /// <summary>
        /// Creates an instance of <see cref="ToleranceUsageMultiCharacteristicComparer"/>
        /// </summary>
        public ToleranceUsageMultiCharacteristicComparer()
        {

        }

        /// <inheritdoc />
        public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService)
        {
            return PiWeb.Common.Localization.ResourceHelper.Get(typeof(MultiCharacteristicComparer), "OutOfTolerance");
        }

        /// <inheritdoc />
        protected override object CalcValue(IInspectionPlanEntity entity)
        {
            // Without settings the tolerance limit configuration, and with it the usage, cannot be
            // computed.
            if (entity == null || SettingsService == null)
            {
                return null;
            }

            // Each measurement is indexed by the entity's Uuid. Null entries, values without a
            // number and values whose usage cannot be computed are all dropped.
            var minUtilizations = GetMeasurements()
                                  .SelectMany(m => m)
                                  .Select(m => m[entity.Uuid])
                                  .Where(value => value != null)
                                  .Where(v => v.Value.HasValue)
                                  .Select(value => value.Characteristic.GetLimitUsage(value.Value, WellKnownToleranceLimits.ControlLimit, SettingsService.ToleranceLimitsConfiguration))
                                  .Where(usage => usage.HasValue);

            // Starting at double.MinValue means an entity with no usable value returns
            // double.MinValue, not null or zero.
            var biggestUtilization = double.MinValue;
            foreach (var minUtilization in minUtilizations)
            {
                // Taking absolute values makes usage on either side of the tolerance count alike;
                // usages of -1.2 and 0.8 give 1.2.
                biggestUtilization = Math.Max(biggestUtilization, Math.Abs(minUtilization.Value));
            }

            return biggestUtilization;
        }
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // The type check runs first, so base equality is only consulted for comparers of this
            // type; there is no further state to compare.
            return obj is ToleranceUsageMultiCharacteristicComparer && base.Equals(obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

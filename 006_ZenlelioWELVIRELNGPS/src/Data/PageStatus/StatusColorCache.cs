/*
 * Memoizes per-entity lookups of the characteristic type and of the red and yellow tolerance
 * limits used for status colors. Each getter checks its own dictionary and computes the value only
 * on a miss, then keeps it for the life of the cache. Entities are compared through
 * ReferenceEqualityComparer rather than default equality.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Common;
using static Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;

namespace Zenlelio.WELVIREL.NGPS.Data.PageStatus {
    public class StatusColorCache {

        #region fields

        private readonly Dictionary<IInspectionPlanEntity, Characteristic.Type> _CharacteristicTypes = new Dictionary<IInspectionPlanEntity, Characteristic.Type> ( new ReferenceEqualityComparer<IInspectionPlanEntity>() );

        private readonly Dictionary<IInspectionPlanEntity, Tolerance> _RedRangeLimits = new Dictionary<IInspectionPlanEntity, Tolerance> ( new ReferenceEqualityComparer<IInspectionPlanEntity>() );

        private readonly Dictionary<IInspectionPlanEntity, Tolerance> _YellowRangeLimits = new Dictionary<IInspectionPlanEntity, Tolerance> ( new ReferenceEqualityComparer<IInspectionPlanEntity>() );

        private readonly Dictionary<IInspectionPlanEntity, int?> _Decimals = new Dictionary<IInspectionPlanEntity, int?> ( new ReferenceEqualityComparer<IInspectionPlanEntity>() );

        #endregion

        #region methods

        public Characteristic.Type GetCharacteristicType ( IInspectionPlanEntity entity )
        {
            if ( _CharacteristicTypes.TryGetValue ( entity, out Characteristic.Type result ) == false )
            {
                _CharacteristicTypes[entity] = result = entity.GetCharacteristicType();
            }

            return result;
        }

        public Tolerance GetRedRangeLimit ( IInspectionPlanEntity entity, ToleranceLimitsConfiguration config )
        {
            // The configuration is not part of the key. The first config passed for an entity
            // fixes its red limit, and later calls with another config get that cached value.
            if ( _RedRangeLimits.TryGetValue ( entity, out Tolerance result ) == false )
            {
                // The configured red limit choice selects an entry of the configuration, which
                // GetLimit applies together with the tolerance usage mode.
                _RedRangeLimits[entity] = result = entity.GetLimit ( config[config.RedRangeLimit], config.ToleranceUsageMode );
            }

            return result;
        }

        public Tolerance GetYellowRangeLimit ( IInspectionPlanEntity entity, ToleranceLimitsConfiguration config )
        {
            // Cached the same way as the red limit, so it also ignores a changed configuration
            // after the first call.
            if ( _YellowRangeLimits.TryGetValue ( entity, out Tolerance result ) == false )
            {
                _YellowRangeLimits[entity] = result = entity.GetLimit ( config[config.YellowRangeLimit], config.ToleranceUsageMode );
            }

            return result;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    /// <summary>
    /// Two independent caches: measurement lists keyed by search filter, and converted values keyed
    /// by measurement then characteristic. Nothing is ever evicted.
    /// </summary>
    internal sealed class MeasurementDataCache
    {
        /// <summary>
        /// Keys are compared with MeasurementSearchCriteriaComparer, so two separately built
        /// filters with the same search settings hit the same entry.
        /// </summary>
        private readonly Dictionary<MeasurementFilterAttributes, Measurement[]> _MeasurementCache =
            new Dictionary<MeasurementFilterAttributes, Measurement[]>(MeasurementSearchCriteriaComparer.Default);

        private readonly Dictionary<Guid, Dictionary<Guid, MeasurementValue>> _MeasurementDataCache =
            new Dictionary<Guid, Dictionary<Guid, MeasurementValue>>();

        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

        /// <summary>
        /// Prepares a new MeasurementDataCache instance.
        /// </summary>
        /// <param name="inspectionPlanLookupService">The instance of <see cref="IInspectionPlanLookupService"/> which should be used when resolving characteristics.</param>
        public MeasurementDataCache(IInspectionPlanLookupService inspectionPlanLookupService)
        {
            _InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
        }

        /// <summary>
        /// Adds the measurements to the cache.
        /// </summary>
        /// <param name="criteria">The criteria used to retrieve the measurements.</param>
        /// <param name="measurements">The measurements to add to the cache.</param>
        /// <returns>
        /// The measurements converted to the Framework measurement type (<see cref="Measurement"/>).
        /// </returns>
        public Measurement[] AddMeasurementsToCache(MeasurementFilterAttributes criteria, SimpleMeasurement[] measurements)
        {
            // Times and catalogs are adjusted on the raw measurements before conversion, so the
            // cached result already holds local times and the inserted catalog entries.
            AdjustTimeZone(measurements);
            AdjustCatalogs(measurements);

            var converted = _InspectionPlanLookupService.ConvertMeasurements(measurements);
            // The key is a copy so that later changes to the caller's filter object don't alter a
            // key already stored. Array and condition members are shared, not copied, so mutating
            // their contents still affects the key. An existing entry for equal criteria is
            // replaced.
            _MeasurementCache[Clone(criteria)] = converted;

            return converted;
        }

        /// <summary>
        /// Tries to retrieve the measurements from the cache.
        /// </summary>
        /// <param name="criteria">The criteria used to retrieve the measurements.</param>
        /// <param name="result">When this method returns, contains the measurements which match the criteria; or null, if the measurements search criteria are not in the cache. This parameter is passed uninitialized.</param>
        /// <returns>
        /// true if the measurements search criteria are found in the cache; otherwise, false.
        /// </returns>
        public bool TryGetMeasurementsFromCache(MeasurementFilterAttributes criteria, out Measurement[] result)
        {
            // Returns false with result null when no equal criteria were stored; a stored empty
            // array still counts as a hit.
            return _MeasurementCache.TryGetValue(criteria, out result);
        }

        /// <summary>
        /// Adds the values to cache.
        /// </summary>
        /// <param name="measUuid">The measurement uuid.</param>
        /// <param name="values">The values.</param>
        public void AddValuesToCache(Guid measUuid, IEnumerable<DataCharacteristic> values)
        {
            if (values == null)
            {
                return;
            }

            Dictionary<Guid, MeasurementValue> measurementCache;
            // The per-measurement dictionary is created even if every value later fails to
            // convert, so a measurement can have an empty entry.
            if (!_MeasurementDataCache.TryGetValue(measUuid, out measurementCache))
            {
                _MeasurementDataCache[measUuid] = measurementCache = new Dictionary<Guid, MeasurementValue>();
            }

            foreach (var value in values)
            {
                var convertedValue = _InspectionPlanLookupService.ConvertValue(measUuid, value);
                if (convertedValue == null)
                {
                    // Values the lookup service cannot convert are skipped rather than cached, so
                    // IsCached stays false for them.
                    continue;
                }

                // A later value with the same characteristic overwrites the earlier one.
                measurementCache[value.Uuid] = convertedValue;
            }
        }

        /// <summary>
        /// Adds the values to cache.
        /// </summary>
        /// <param name="measUuid">The measurement uuid.</param>
        /// <param name="value">The value.</param>
        public void AddValueToCache(Guid measUuid, DataCharacteristic value)
        {
            if (value == null)
            {
                return;
            }

            Dictionary<Guid, MeasurementValue> measurementCache;
            if (!_MeasurementDataCache.TryGetValue(measUuid, out measurementCache))
            {
                _MeasurementDataCache[measUuid] = measurementCache = new Dictionary<Guid, MeasurementValue>();
            }

            var convertedValue = _InspectionPlanLookupService.ConvertValue(measUuid, value);
            if (convertedValue == null)
            {
                return;
            }

            measurementCache[value.Uuid] = convertedValue;
        }

        /// <summary>
        /// Gets the values from cache.
        /// </summary>
        /// <param name="measUuid">The measurement uuid.</param>
        /// <param name="characteristics">The characteristics.</param>
        /// <returns></returns>
        public MeasurementValue[] GetValuesFromCache(Guid measUuid, ICollection<Guid> characteristics)
        {
            // Characteristics not in the cache are left out, so the result can be shorter than the
            // request and gives no hint which ones are missing; an unknown measurement yields an
            // empty array.
            var result = new List<MeasurementValue>(characteristics.Count);

            Dictionary<Guid, MeasurementValue> measurementCache;
            if (_MeasurementDataCache.TryGetValue(measUuid, out measurementCache))
            {
                foreach (var characteristic in characteristics)
                {
                    MeasurementValue value;
                    if (measurementCache.TryGetValue(characteristic, out value))
                    {
                        result.Add(value);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Checks if a specific value is cached.
        /// </summary>
        /// <param name="measUuid">The measurement uuid.</param>
        /// <param name="characteristic">The characteristic uuid.</param>
        /// <returns><see langword="true"/> if the value is cached; else <see langword="false"/></returns>
        public bool IsCached(Guid measUuid, Guid characteristic)
        {
            return _MeasurementDataCache.TryGetValue(measUuid, out var measurementsCache)
                && measurementsCache.ContainsKey(characteristic);
        }

        private void AdjustTimeZone(SimpleMeasurement[] measurements)
        {
            if (_InspectionPlanLookupService.Configuration is null)
            {
                return;
            }

            foreach (var attributeDefinition in _InspectionPlanLookupService.Configuration.MeasurementAttributes)
            {
                // Only plain attribute definitions of type DateTime are rewritten; catalog and
                // other definitions are skipped.
                if (attributeDefinition is not AttributeDefinition singleAttributeDefinition)
                {
                    continue;
                }

                if (singleAttributeDefinition.Type != AttributeType.DateTime)
                {
                    continue;
                }

                foreach (var measurement in measurements)
                {
                    var attributeInstance = measurement.GetAttribute(attributeDefinition.Key);
                    if (attributeInstance is null || string.IsNullOrEmpty(attributeInstance.Value))
                    {
                        continue;
                    }

                    // RoundtripKind keeps the offset kind of the text, so only values marked as
                    // UTC are shifted; local or unspecified times are written back unchanged.
                    var mDateTime = XmlConvert.ToDateTime(attributeInstance.Value, XmlDateTimeSerializationMode.RoundtripKind);
                    if (mDateTime.Kind == DateTimeKind.Utc)
                    {
                        mDateTime = mDateTime.ToLocalTime();
                    }

                    // The attribute is always rewritten, even when no conversion happened, which
                    // normalises its text to the round-trip format.
                    measurement.SetAttribute(new Attribute(attributeDefinition.Key, XmlConvert.ToString(mDateTime, XmlDateTimeSerializationMode.RoundtripKind)));
                }
            }
        }

        private void AdjustCatalogs(SimpleMeasurement[] measurements)
        {
            if (_InspectionPlanLookupService.Configuration is null)
            {
                return;
            }

            var catalogs = _InspectionPlanLookupService.Configuration.MeasurementAttributes
                .OfType<CatalogAttributeDefinition>()
                .ToList();

            foreach (var measurement in measurements)
            {
                // Only catalogs with no attribute at all get a null entry; existing ones, even
                // empty, are left alone.
                foreach (var catalog in catalogs.Where(c => measurement.GetAttribute(c.Key) == null))
                {
                    // needed for LoadSettings where an empty <Item> element is not valid
                    // however, such attributes are empty by default
                    measurement.InsertNullAttribute(catalog.Key);
                }
            }
        }

        /// <summary>
        /// Shallow copy: arrays, the search condition and the attribute selector are the same
        /// references as in the input.
        /// </summary>
        private static MeasurementFilterAttributes Clone(MeasurementFilterAttributes filter)
        {
            var result = new MeasurementFilterAttributes();
            result.Deep = filter.Deep;
            result.LimitResult = filter.LimitResult;
            result.SearchCondition = filter.SearchCondition;
            result.MeasurementUuids = filter.MeasurementUuids;
            result.MergeAttributes = filter.MergeAttributes;
            result.MergeCondition = filter.MergeCondition;
            result.MergeMasterPart = filter.MergeMasterPart;
            result.OrderBy = filter.OrderBy;
            result.PartUuids = filter.PartUuids;
            result.Statistics = filter.Statistics;
            result.RequestedMeasurementAttributes = filter.RequestedMeasurementAttributes;
            result.FromModificationDate = filter.FromModificationDate;
            result.ToModificationDate = filter.ToModificationDate;
            result.AggregationMeasurements = filter.AggregationMeasurements;
            return result;
        }
    }
}

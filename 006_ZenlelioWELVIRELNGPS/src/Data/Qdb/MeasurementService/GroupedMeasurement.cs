/*
 * Combines one or more measurements, sorted by time, into one measurement whose values are keyed
 * by characteristic UUID. Header data such as time, UUIDs and attributes comes from the newest
 * measurement, and each characteristic takes its value from the newest measurement that has one.
 * The main constructors fill _Values through InitializeMeasurementValues, which can also swap each
 * characteristic for its inspection-plan state at the measurement time. After that,
 * CalculateDeviations, UpdateCalculatedCharacteristics and SetAggregatedMeasuredValue each rewrite
 * entries in the same _Values dictionary, so each call sees what earlier calls left there.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using PiWeb.Api.DataService.Calculation;
    using InspectionPlanService;
    using PiWeb.Api.DataService.Rest;
    using PiWeb.Common.Collections;
    using PiWeb.InspectionPlan;
    using AggregatedValueSelectionType = AggregationMeasurements.AggregatedValueSelectionType;

    [DebuggerDisplay("GroupedMeasurement [{UUID}], {Values.Count} values")]
    public class GroupedMeasurement : IAttributeCollection
    {
        /// <summary>
        /// The characteristics this instance gathers values for. The constructors that take an
        /// array replace null with an empty one, so loops over it need no null check.
        /// </summary>
        private readonly IInspectionPlanEntity[] _Characteristics;
        /// <summary>
        /// Compared with Equals in GetMeasurementValue to find sibling grouped measurements in the
        /// same group. The single-measurement constructors leave it null, and null selects the
        /// ungrouped lookup.
        /// </summary>
        private readonly object _PrimaryMeasurementGroupByKey;
        /// <summary>
        /// Holds at most one value per characteristic UUID, and only for characteristics where a
        /// value was found. Later methods overwrite entries in place.
        /// </summary>
        private readonly Dictionary<Guid, MeasurementValue> _Values = new Dictionary<Guid, MeasurementValue>();
        /// <summary>
        /// When true, values carry the characteristic as it was at Time, and CalculateDeviations
        /// reads nominals from that version.
        /// </summary>
        private readonly bool _UseHistory;

        /// <summary>
        /// Throws if the sequence is null or holds only null entries. For example, three
        /// measurements with one null leave two, ordered by Time.
        /// </summary>
        public GroupedMeasurement(IEnumerable<Measurement> measurements, IInspectionPlanEntity[] characteristics, object primaryMeasurementGroupByKey, bool useHistory)
        {
            if (measurements == null)
            {
                throw new ArgumentNullException("measurements");
            }

            // Sorting by ascending Time makes the last element the newest. Every Last()-based
            // property and the backward search in InitializeForMultipleMeasurements rely on this
            // order.
            OriginalMeasurements = measurements
                .FilterNull()
                .OrderBy(m => m.Time)
                .ToArray();

            // If every input was null the array is empty, and Last() would fail later, so
            // construction stops here.
            if (OriginalMeasurements == null || OriginalMeasurements.Length == 0)
            {
                throw new InvalidOperationException("GroupedMeasurement must contain at least one measurement!");
            }

            _UseHistory = useHistory;
            _Characteristics = characteristics ?? new IInspectionPlanEntity[0];
            _PrimaryMeasurementGroupByKey = primaryMeasurementGroupByKey;
            InitializeMeasurementValues();
        }

        /// <summary>
        /// No group key is set, so GetMeasurementValue falls back to its ungrouped search of the
        /// view.
        /// </summary>
        public GroupedMeasurement(Measurement measurement, IInspectionPlanEntity[] characteristics, bool useHistory)
        {
            if (measurement == null)
            {
                throw new ArgumentNullException("measurement");
            }

            OriginalMeasurements = new[] { measurement };
            _UseHistory = useHistory;
            _Characteristics = characteristics ?? new IInspectionPlanEntity[0];
            InitializeMeasurementValues();
        }

        /// <summary>
        /// Reuses the source's measurement array and copies its existing MeasurementValue entries
        /// without re-running initialization, so values the source already rewrote carry over as
        /// they are. Characteristics that have no value in the source get no entry.
        /// </summary>
        public GroupedMeasurement(GroupedMeasurement groupedMeasurement, IInspectionPlanEntity[] characteristics)
        {
            _UseHistory = groupedMeasurement._UseHistory;
            OriginalMeasurements = groupedMeasurement.OriginalMeasurements;
            _Characteristics = characteristics ?? new IInspectionPlanEntity[0];
            _PrimaryMeasurementGroupByKey = groupedMeasurement._PrimaryMeasurementGroupByKey;
            _Values = new Dictionary<Guid, MeasurementValue>();

            foreach (IInspectionPlanEntity c in _Characteristics)
            {
                var value = groupedMeasurement[c.Uuid];
                if (value != null)
                {
                    _Values.Add(c.Uuid, value);
                }
            }
        }

        /// <summary>
        /// Takes the characteristics from the measurement's own values. History stays off and the
        /// group key stays null. _Values remains empty unless initialize is true, and even then
        /// only raw values are loaded, with no history step.
        /// </summary>
        public GroupedMeasurement(Measurement measurement, bool initialize = false)
        {
            OriginalMeasurements = new[] { measurement };
            _Characteristics = measurement.Values
                .Select(v => v.Characteristic)
                .ToArray();

            if (initialize)
            {
                InitializeOriginalMeasurementValues();
            }
        }

        public AttributeValue? this[ushort key]
        {
            get { return OriginalMeasurements.Last().GetAttribute(key); }
        }

        /// <summary>
        /// Returns null when the characteristic has no entry, because TryGetValue leaves the
        /// reference default.
        /// </summary>
        public MeasurementValue this[Guid characteristicUuid]
        {
            get
            {
                _Values.TryGetValue(characteristicUuid, out var measurementValue);

                return measurementValue;
            }
        }

        /// <summary>
        /// This is the dictionary's live value collection, so it reflects later writes to _Values.
        /// </summary>
        public ICollection<MeasurementValue> Values
        {
            get { return _Values.Values; }
        }

        public Measurement[] OriginalMeasurements { get; }
        public DateTime? Time
        {
            get { return OriginalMeasurements.Last().Time; }
        }

        public Guid PartUUID
        {
            get { return OriginalMeasurements.Last().PartUuid; }
        }

        public Guid UUID
        {
            get { return OriginalMeasurements.Last().Uuid; }
        }

        public DateTime LastModified
        {
            get { return OriginalMeasurements.Last().LastModified; }
        }

        /// <summary>
        /// Created comes from the oldest measurement, while Time, UUID and LastModified come from
        /// the newest.
        /// </summary>
        public DateTime Created
        {
            get { return OriginalMeasurements.First().Created; }
        }

        /// <summary>
        /// Returns an empty string when Time is null. The date and time parts are formatted with
        /// the current culture.
        /// </summary>
        public string Name
        {
            get
            {
                var stringBuilder = new StringBuilder();
                if (Time.HasValue)
                {
                    stringBuilder.Append(Time.Value.ToShortDateString()).Append(" ").Append(Time.Value.ToLongTimeString());
                }

                return stringBuilder.ToString();
            }
        }

        public IEnumerable<AttributeValue> Attributes
        {
            get { return OriginalMeasurements.Last().Attributes; }
        }

        public string Comment
        {
            get { return GetString(9); }
        }

        private Measurement LastMeasurement
        {
            get { return OriginalMeasurements[OriginalMeasurements.Length - 1]; }
        }

        public AttributeValue? GetAttribute(ushort key)
        {
            return LastMeasurement.GetAttribute(key);
        }

        public int? GetInteger(ushort key)
        {
            return LastMeasurement.GetInteger(key);
        }

        public double? GetDouble(ushort key)
        {
            return LastMeasurement.GetDouble(key);
        }

        public string GetString(ushort key)
        {
            return LastMeasurement.GetString(key);
        }

        public DateTime? GetDate(ushort key)
        {
            return LastMeasurement.GetDate(key);
        }

        /// <summary>
        /// No measurements leaves _Values untouched. One measurement stores its value objects as
        /// they are. Several measurements build new value objects.
        /// </summary>
        private void InitializeOriginalMeasurementValues()
        {
            switch (OriginalMeasurements.Length)
            {
                case 0:
                    return;

                case 1:
                    InitializeForSingleMeasurement();
                    break;

                default:
                    InitializeForMultipleMeasurements();
                    break;
            }
        }

        private void InitializeForSingleMeasurement()
        {
            var measurement = OriginalMeasurements[0];
            foreach (var characteristic in _Characteristics)
            {
                var measurementValue = measurement[characteristic.Uuid];
                if (measurementValue != null)
                {
                    _Values[characteristic.Uuid] = measurementValue;
                }
            }
        }

        /// <summary>
        /// For each characteristic, searches from newest to oldest and keeps the first value found,
        /// rewrapped with the newest measurement's UUID. Example: if A is older than B and only A
        /// has characteristic X, X's value comes from A but is tagged with B's UUID.
        /// </summary>
        private void InitializeForMultipleMeasurements()
        {
            var latestMeasurementUuid = OriginalMeasurements[OriginalMeasurements.Length - 1].Uuid;

            foreach (var characteristic in _Characteristics)
            {
                for (var index = OriginalMeasurements.Length - 1; index >= 0; index--)
                {
                    var measurementValue = OriginalMeasurements[index][characteristic.Uuid];
                    if (measurementValue != null)
                    {
                        _Values[characteristic.Uuid] = new MeasurementValue(latestMeasurementUuid, measurementValue);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears before loading so that a repeated call cannot leave stale entries.
        /// </summary>
        private void InitializeMeasurementValues()
        {
            _Values.Clear();
            InitializeOriginalMeasurementValues();

            if(!_UseHistory)
            {
                return;
            }

            foreach (var characteristic in _Characteristics)
            {
                if (!_Values.TryGetValue(characteristic.Uuid, out var measurementValue))
                {
                    continue;
                }

                // Looks up the characteristic version valid at the measurement time. If Time is
                // null or that lookup returns null, a SimpleInspectionPlanEntity copy of the
                // current characteristic's uuid, version, timestamp, comment, path and type is
                // used instead.
                var historicalEntity = Time.HasValue ? measurementValue.Characteristic[Time.Value] : null;

                var entity = historicalEntity == null ? new SimpleInspectionPlanEntity(measurementValue.Characteristic.Uuid, measurementValue.Characteristic.Version, measurementValue.Characteristic.Timestamp, measurementValue.Characteristic.Comment, measurementValue.Characteristic.Path, measurementValue.Characteristic.Type) : historicalEntity;

                // Rebuilds the value with the chosen entity but keeps its measurement UUID and a
                // copy of its attributes.
                _Values[characteristic.Uuid] = new MeasurementValue(measurementValue.MeasurementUuid, entity, measurementValue.Attributes.ToArray());
            }
        }

        /// <summary>
        /// Does nothing when config is null or inactive. With reference measurements, the value
        /// becomes value minus the average of the non-null reference values, or null if there are
        /// none, and characteristics missing from the reference map stay unchanged. Otherwise, in
        /// nominal mode, the value becomes value minus nominal, or null without a nominal. Example:
        /// value 10.2 with references 10.0, null and 10.1 averages 10.05 and gives 0.15.
        /// </summary>
        public void CalculateDeviations(MeasurementSearchCriteria.ShowDeviationsConfig config, MultiDictionary<Guid, double?> referenceMeasurementValues)
        {
            if (config == null || !config.IsActive)
            {
                return;
            }

            // Takes a snapshot so the loop can replace entries in _Values while it runs. Values
            // without a characteristic or without a number are left as they are.
            foreach (MeasurementValue value in Values.ToArray().Where(v => v.Characteristic != null && v.Value.HasValue))
            {
                IInspectionPlanEntity characteristic = value.Characteristic;

                // With history, the nominal and the entity settings come from the characteristic
                // version at the measurement time.
                if (_UseHistory && Time.HasValue)
                {
                    characteristic = value.Characteristic[Time.Value];
                }

                if (config.HasReferenceMeasurements)
                {
                    if (referenceMeasurementValues != null && referenceMeasurementValues.TryGetValue(value.Characteristic.Uuid, out var referenceValues))
                    {
                        var values = referenceValues.Where(v => v.HasValue).Select(v => v.Value).ToArray();
                        _Values[value.Characteristic.Uuid] = new MeasurementValue(UUID, QdbDataProviderHelper.ApplyShowDeviationSettingsToEntity(characteristic, config),
                                                                                  values.Length == 0
                                                                                      ? (double?)null
                                                                                      : value.Value - values.Average());
                    }
                }
                else if (config.ShowDeviationsMode == MeasurementSearchCriteria.ShowDeviationsMode.DeviationFromNominalValue)
                {
                    double? nominal = characteristic.GetNominal();
                    if (nominal.HasValue)
                    {
                        _Values[value.Characteristic.Uuid] = new MeasurementValue(UUID, QdbDataProviderHelper.ApplyShowDeviationSettingsToEntity(characteristic, config), value.Value - nominal.Value);
                    }
                    else
                    {
                        _Values[value.Characteristic.Uuid] = new MeasurementValue(UUID, QdbDataProviderHelper.ApplyShowDeviationSettingsToEntity(characteristic, config), (double?)null);
                    }
                }
            }
        }

        /// <summary>
        /// calculatedCharacteristics caches interpreters by characteristic UUID across calls. A
        /// characteristic with no cache entry and no formula is skipped. A cached null marks a
        /// formula that failed to parse, and that characteristic still gets an entry with a null
        /// value.
        /// </summary>
        public void UpdateCalculatedCharacteristics(IDictionary<Guid, MathInterpreter> calculatedCharacteristics, InspectionPlanService.IInspectionPlanLookupService inspectionPlanLookupService, IMeasurementView view)
        {
            if (_Characteristics.Length == 0)
            {
                return;
            }

            foreach (IInspectionPlanEntity characteristic in _Characteristics)
            {
                var isCalculatedCharacteristic = false;
                // A cache hit means the characteristic is calculated, even when the cached
                // interpreter is null.
                if (!calculatedCharacteristics.TryGetValue(characteristic.Uuid, out MathInterpreter mathInterpreter))
                {
                    var formula = characteristic.GetFormula();
                    if (!string.IsNullOrEmpty(formula))
                    {
                        isCalculatedCharacteristic = true;
                        // The interpreter resolves characteristic attributes through this object's
                        // values and the lookup service.
                        mathInterpreter = inspectionPlanLookupService.CreateMathInterpreter((path, key, time) =>
                        {
                            return GetCharacteristicAttributeInternal(path, key, time, inspectionPlanLookupService);
                        });
                        // A parse failure is cached as null, so later calls skip parsing and store
                        // a null value.
                        try
                        {
                            mathInterpreter.Parse(formula, characteristic.Path);
                            calculatedCharacteristics[characteristic.Uuid] = mathInterpreter;
                        }
                        catch
                        {
                            mathInterpreter = null;
                            calculatedCharacteristics[characteristic.Uuid] = null;
                        }
                    }
                }
                else
                {
                    isCalculatedCharacteristic = true;
                }

                if (isCalculatedCharacteristic)
                {
                    double? value = null;
                    if (mathInterpreter != null)
                    {
                        // The interpreter reads measured values by path, measurement attributes as
                        // doubles, and the evaluation time from Time.
                        value = mathInterpreter.GetResult(path => GetMeasurementValue(view, path, inspectionPlanLookupService), GetMeasurementAttribute, Time);
                    }

                    // Keeps the existing value's data, if any, and replaces only the number, which is null
                    // when there is no usable interpreter.
                    _Values[characteristic.Uuid] = _Values.TryGetValue(characteristic.Uuid, out var existingValue)
                        ? new MeasurementValue(existingValue, value)
                        : new MeasurementValue(UUID, characteristic, value);
                }
            }
        }

        /// <summary>
        /// Prefers the characteristic held in this object's value, which may be the historical
        /// version, and reads it at the given time when one is supplied. Otherwise it reads the
        /// plan entity. It returns null when the path resolves to nothing.
        /// </summary>
        private object GetCharacteristicAttributeInternal(PathInformation path, ushort key, DateTime? time,
                                                          InspectionPlanService.IInspectionPlanLookupService inspectionPlanLookupService)
        {
            IInspectionPlanEntity characteristic = inspectionPlanLookupService.GetEntity(path);
            if (characteristic != null)
            {
                if (_Values.TryGetValue(characteristic.Uuid, out MeasurementValue val))
                {
                    return time.HasValue ? val.Characteristic[key, time.Value] : val.Characteristic[key];
                }

                return characteristic[key];
            }

            return null;
        }

        /// <summary>
        /// Any exception while reading the attribute is turned into null.
        /// </summary>
        private double? GetMeasurementAttribute(ushort key)
        {
            try
            {
                return LastMeasurement.GetDouble(key);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// First uses this object's own value. If there is none and a group key is set, it takes
        /// the first other measurement in the view with an equal key that has a value for the
        /// characteristic. Without a key, it uses another measurement's value only when exactly one
        /// exists. Two candidates give null because the choice would be ambiguous.
        /// </summary>
        private double? GetMeasurementValue(IMeasurementView view, PathInformation characteristicPath,
                                            InspectionPlanService.IInspectionPlanLookupService inspectionPlanLookupService)
        {
            MeasurementValue measurementValue = null;
            IInspectionPlanEntity characteristic = inspectionPlanLookupService.GetEntity(characteristicPath);
            if (characteristic != null)
            {
                if (!_Values.TryGetValue(characteristic.Uuid, out measurementValue))
                {
                    if (_PrimaryMeasurementGroupByKey != null)
                    {
                        measurementValue = view.Measurements.Where(m => m != this && Equals(m._PrimaryMeasurementGroupByKey, _PrimaryMeasurementGroupByKey))
                                               .SelectMany(m => m.Values)
                                               .FilterNull()
                                               .FirstOrDefault(m => m.Characteristic.Uuid == characteristic.Uuid);
                    }
                    else
                    {
                        var measurementValues = view.Measurements.Where(m => m != this)
                                               .SelectMany(m => m.Values)
                                               .FilterNull()
                                               .Where(m => m.Characteristic.Uuid == characteristic.Uuid)
                                               .ToArray();
                        if (measurementValues.Length == 1)
                        {
                            measurementValue = measurementValues[0];
                        }
                    }
                }
            }

            return measurementValue?.Value;
        }
        /// <summary>
        /// Null or All leaves all values unchanged. Otherwise each existing value keeps its data
        /// but takes its number from the selected aggregate attribute. An unmatched selection, or a
        /// missing attribute, sets the number to null.
        /// </summary>
        public void SetAggregatedMeasuredValue(AggregatedValueSelectionType? aggregatedValueSelectionType)
        {
            if (!aggregatedValueSelectionType.HasValue || aggregatedValueSelectionType.Value == AggregatedValueSelectionType.All)
            {
                return;
            }

            foreach (IInspectionPlanEntity characteristic in _Characteristics)
            {
                if (!_Values.TryGetValue(characteristic.Uuid, out MeasurementValue initialMeasurementValue))
                {
                    continue;
                }

                double? attributeValue = null;
                switch (aggregatedValueSelectionType.Value)
                {
                    case AggregatedValueSelectionType.Minimum:
                        attributeValue = initialMeasurementValue.GetDouble(21000);
                        break;
                    case AggregatedValueSelectionType.Maximum:
                        attributeValue = initialMeasurementValue.GetDouble(21001);
                        break;
                    case AggregatedValueSelectionType.Mean:
                        attributeValue = initialMeasurementValue.GetDouble(21003);
                        break;
                    case AggregatedValueSelectionType.Median:
                        attributeValue = initialMeasurementValue.GetDouble(21005);
                        break;
                    case AggregatedValueSelectionType.Range:
                        attributeValue = initialMeasurementValue.GetDouble(21002);
                        break;
                    case AggregatedValueSelectionType.Sigma:
                        attributeValue = initialMeasurementValue.GetDouble(21004);
                        break;
                    case AggregatedValueSelectionType.LowerQuartile:
                        attributeValue = initialMeasurementValue.GetDouble(21006);
                        break;
                    case AggregatedValueSelectionType.UpperQuartile:
                        attributeValue = initialMeasurementValue.GetDouble(21007);
                        break;
                    case AggregatedValueSelectionType.Cp:
                        attributeValue = initialMeasurementValue.GetDouble(21008);
                        break;
                    case AggregatedValueSelectionType.Cpk:
                        attributeValue = initialMeasurementValue.GetDouble(21009);
                        break;
                    case AggregatedValueSelectionType.MeasurementCount:
                        // Unlike the other cases, the count is read from the newest measurement's
                        // attributes rather than from the characteristic's value.
                        attributeValue = GetDouble(101);
                        break;
                }

                _Values[characteristic.Uuid] = new MeasurementValue(initialMeasurementValue, attributeValue);
            }
        }

        public object GetValue(ushort key)
        {
            return LastMeasurement.GetValue(key);
        }
    }
}

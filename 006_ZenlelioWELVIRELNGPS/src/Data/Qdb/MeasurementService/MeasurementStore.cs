/*
 * Keeps measurements in two layers: a base layer loaded from the data service and an overlay of
 * unsaved edits, with reads merging the overlay onto a clone of the base entry. AddMeasurements
 * fills the base layer, Add records edits in the overlay, and Commit writes the overlay to the
 * server through a quality database created for that call, reloads what it wrote into the base
 * layer and empties the overlay. Add, Remove, RevertChanges, Clear and a completed Commit raise
 * MeasurementStoreChanged. Enumeration yields only base entries, so uncommitted new measurements
 * are reachable only through the indexer and NewMeasurements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Calculation;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Converters;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  public class MeasurementStore : IMeasurementStore
  {
    readonly IInspectionPlanService _InspectionPlanService;
    readonly IQualityDatabaseFactory _QualityDatabaseFactory;
    /// <summary>
    /// Base layer keyed by measurement uuid; only AddMeasurements, Remove and Clear change it,
    /// never Add.
    /// </summary>
    readonly Dictionary<Guid, Measurement> _BaseMeasurements = new Dictionary<Guid, Measurement>();
    /// <summary>
    /// Overlay of local edits; the flag is true when the uuid had no base entry at its first Add,
    /// marking a measurement created locally.
    /// </summary>
    readonly Dictionary<Guid, (Measurement, bool)> _OverlayMeasurements = new Dictionary<Guid, (Measurement, bool)>();

    /// <inheritdoc />
    public IDictionary<Guid, MathInterpreter> CalculatedCharacteristics { get; } = new Dictionary<Guid, MathInterpreter>();

    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementStore"/> class.
    /// </summary>
    /// <param name="inspectionPlanService">Inspection plan service, <see cref="IInspectionPlanService"/> interface.</param>
    /// <param name="qualityDatabaseFactory">Quality database factory.</param>
    public MeasurementStore(IInspectionPlanService inspectionPlanService, IQualityDatabaseFactory qualityDatabaseFactory)
    {
      _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
      _QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
    }

    /// <inheritdoc />
    public event EventHandler<MeasurementStoreChangedEventArgs> MeasurementStoreChanged;

    /// <inheritdoc />
    public Measurement this[Guid measurementUuid]
    {
      get { return GetMeasurementInternal(measurementUuid); }
    }

    /// <inheritdoc />
    public bool UseHistory
    {
      get { return _InspectionPlanService.UseHistory; }
    }

    /// <inheritdoc />
    public bool HasChanges 
    {
      // A non-empty overlay alone is not enough: each overlay entry is resolved to its merged view
      // and compared with the base, so edits that only repeat base values report no changes.
      get { return _OverlayMeasurements.Count > 0 && _OverlayMeasurements.Values.Select(m => GetMeasurementInternal(m.Item1.Uuid)).Any(m => IsChangedMeasurement(m) || m.Values.Any(IsChangedValue)); }
    }

    /// <inheritdoc />
    public IEnumerable<Measurement> NewMeasurements
    {
      get
      {
        // Yields the overlay part only, not the merged view, for entries flagged as new.
        return _OverlayMeasurements.Values.Where(m => m.Item2).Select(m => m.Item1);
      }
    }

    /// <summary>
    /// Returns null when the uuid is in neither layer. When both layers hold it, the overlay is
    /// merged into a clone rather than into the stored base measurement.
    /// </summary>
    Measurement GetMeasurementInternal(Guid measurementUuid)
    {
      _BaseMeasurements.TryGetValue(measurementUuid, out var baseMeasurement);
      if (_OverlayMeasurements.ContainsKey(measurementUuid))
      {
        if (baseMeasurement == null)
        {
          return _OverlayMeasurements[measurementUuid].Item1;
        }

        var resultMeasurement = baseMeasurement.Clone();
        resultMeasurement.MergeWith(_OverlayMeasurements[measurementUuid].Item1);
        return resultMeasurement;
      }

      return baseMeasurement;
    }

    /// <inheritdoc />
    public void AddMeasurements(IEnumerable<DataMeasurement> measurements, bool replaceExisting = false)
    {
      // Characteristics are resolved through the inspection plan service; the select is lazy and
      // runs inside the loop below.
      var measVals = measurements.Select(m => new MeasurementValueContainer(MeasurementModelExtensions.ConvertMeasurement(_InspectionPlanService, m), MeasurementModelExtensions.ConvertValues(_InspectionPlanService, m.Uuid, m.Characteristics), false));
      AddMeasurementsInternal(measVals, replaceExisting);
    }

    public void AddMeasurements(IEnumerable<MeasurementValueContainer> measurements) => AddMeasurementsInternal(measurements, false);

    void AddMeasurementsInternal(IEnumerable<MeasurementValueContainer> measurements, bool replaceExisting)
    {
      if (measurements == null)
      {
        return;
      }
      // Calculated characteristics are dropped on every call that gets a non-null sequence, even
      // an empty one.
      CalculatedCharacteristics.Clear();
      foreach (var container in measurements)
      {
        var m = container.Measurement;
        var vals = container.Values;
        var measAtts = container.Measurement.Attributes;

        // Replacing, or an unknown uuid, stores a fresh entry. Otherwise timestamps are compared
        // in UTC and the newer measurement is merged onto the older. Example: stored 10:00,
        // incoming 09:00 builds a measurement from the incoming data and merges the stored one
        // onto it.
        if (replaceExisting || !_BaseMeasurements.TryGetValue(m.Uuid, out var baseMeasurement))
        {
          _BaseMeasurements[m.Uuid] = new Measurement(m.Uuid, m.PartUuid, m.LastModified, m.Created, vals, measAtts);
        }
        else if (m.LastModified.ToUniversalTime() >= baseMeasurement.LastModified.ToUniversalTime())
        {
          baseMeasurement.MergeWith(new Measurement(m.Uuid, m.PartUuid, m.LastModified, m.Created, vals, measAtts));
        }
        else
        {
          var result = new Measurement(m.Uuid, m.PartUuid, m.LastModified, m.Created, vals, measAtts);
          result.MergeWith(baseMeasurement);
          _BaseMeasurements[m.Uuid] = result;
        }
      }
    }

    void RaiseChangeStatusChanged(MeasurementStoreChangeType changeType)
    {
      MeasurementStoreChanged?.Invoke(this, new MeasurementStoreChangedEventArgs(changeType));
    }

    /// <inheritdoc/>
    public void RevertChanges()
    {
      _OverlayMeasurements.Clear();
      RaiseChangeStatusChanged(MeasurementStoreChangeType.Reverted);
    }

    /// <inheritdoc />
    public void Remove(Guid measurementUuid)
    {
      // Bit 1 marks a base removal, bit 2 an overlay removal. Any base removal reports
      // MeasurementRemoved, an overlay-only removal reports MeasurementChanged, and an unknown
      // uuid raises nothing.
      byte state = 0;
      if (_BaseMeasurements.Remove(measurementUuid))
        state = 1;
      if (_OverlayMeasurements.Remove(measurementUuid))
        state += 2;
      switch (state)
      {
        case 1:
        case 3:
          RaiseChangeStatusChanged(MeasurementStoreChangeType.MeasurementRemoved);
          break;
        case 2:
          RaiseChangeStatusChanged(MeasurementStoreChangeType.MeasurementChanged);
          break;
      }
    }

    /// <inheritdoc />
    public void Clear()
    {
      _BaseMeasurements.Clear();
      CalculatedCharacteristics.Clear();
      // The overlay is emptied through RevertChanges, so Clear raises Reverted rather than an
      // event of its own.
      RevertChanges();
    }

    /// <inheritdoc />
    public void Commit()
    {
      // Returns silently when nothing differs or there is no connection; the overlay then stays
      // intact.
      if (!HasChanges || !_InspectionPlanService.IsConnected)
      {
        return;
      }

      // The service calls below block on their tasks with Result and Wait, and the database is
      // disposed when the block ends.
      using (var qdb = _QualityDatabaseFactory.CreateQualityDatabase(
        _InspectionPlanService.Connection,
        LoginRequestHandlerFactory.CreateWithoutContext()))
      {
        var database = qdb.DataServiceRest;
        // A single query fetches the server copies of all overlay uuids; presence on the server,
        // not the local new flag, decides between create and update.
        var existingMeasurements =
          database.GetMeasurementValues(null, new MeasurementValueFilterAttributes { MeasurementUuids = _OverlayMeasurements.Keys.ToArray() }, default(CancellationToken)).Result.ToDictionary(m => m.Uuid);

        var newMeasurements = new List<DataMeasurement>();
        var updatedMeasurements = new List<DataMeasurement>();
        // The keys are copied into an array before the loop walks them.
        foreach (var uuid in _OverlayMeasurements.Keys.ToArray())
        {
          var meas = GetMeasurementInternal(uuid);
          if (existingMeasurements.TryGetValue(uuid, out var existingMeasurement))
          {
            var m = meas.ToDataMeasurement();
            // Server characteristics are kept and local ones replace those with the same uuid.
            // Example: server A, B and local B', C send A, B', C.
            var characts = existingMeasurement.Characteristics.ToDictionary(c => c.Uuid);
            foreach (var c in m.Characteristics)
            {
              characts[c.Uuid] = c;
            }
            m.Characteristics = characts.Values.ToArray();

            updatedMeasurements.Add(m);
          }
          else
          {
            newMeasurements.Add(meas.ToDataMeasurement());
          }
        }

        if (newMeasurements.Count > 0)
        {
          // Creations are sent before updates.
          database.CreateMeasurementValues(PrepareDataChanges(newMeasurements), default(CancellationToken)).Wait();
        }

        if (updatedMeasurements.Count > 0)
        {
          database.UpdateMeasurementValues(PrepareDataChanges(updatedMeasurements), default(CancellationToken)).Wait();
        }

        // Written measurements return to the base layer: new ones merge by timestamp, updated ones
        // replace their base entry. This also clears CalculatedCharacteristics.
        AddMeasurements(newMeasurements, false);
        AddMeasurements(updatedMeasurements, true);

        _OverlayMeasurements.Clear();
        RaiseChangeStatusChanged(MeasurementStoreChangeType.Committed);
      }
    }

    DataMeasurement[] PrepareDataChanges(IEnumerable<DataMeasurement> measurements)
    {
      if (measurements == null)
      {
        return new DataMeasurement[0];
      }
      var result = new List<DataMeasurement>();
      // Each measurement is converted to its SOAP form, cloned and converted back, and the
      // filtering below acts on that result.
      foreach (var measClone in measurements.Select(m => m.ToSoap().XmlClone().ToRest()))
      {
        // Characteristics unknown to the inspection plan or without attributes are not sent.
        measClone.Characteristics = measClone.Characteristics.Where(IsValidMeasurementValue).ToArray();
        PrepareCalculatedCharacteristics(measClone);
        result.Add(measClone);
      }
      return result.ToArray();
    }

    void PrepareCalculatedCharacteristics(DataMeasurement measClone)
    {
      foreach (var ch in measClone.Characteristics)
      {
        // GetEntity cannot return null here because the filter above removed characteristics
        // without an entity.
        if (_InspectionPlanService.GetEntity(ch.Uuid).IsCalculatedCharacteristic())
        {
          // For calculated characteristics the local value attribute is stripped before sending.
          ch.Value.Attributes = ch.Value.Attributes.Where(att => att.Key != MetaAttributes.Value.LocalValue).ToArray();
        }
      }
    }

    /// <inheritdoc />
    public void Add(params Measurement[] measurements)
    {
      if (measurements == null)
      {
        return;
      }

      var isNewMeasurement = false;

      foreach (var measurement in measurements)
      {
        // The first Add for a uuid creates an empty overlay entry with only uuid and part uuid;
        // every Add then merges the given measurement into it.
        if (!_OverlayMeasurements.TryGetValue(measurement.Uuid, out _))
        {
          var newMeasurement = new Measurement(measurement.Uuid, measurement.PartUuid);
          if (!_BaseMeasurements.ContainsKey(measurement.Uuid))
          {
            isNewMeasurement = true;
            _OverlayMeasurements[measurement.Uuid] = (newMeasurement, true);
          }
          else
          {
            _OverlayMeasurements[measurement.Uuid] = (newMeasurement, false);
          }
        }

        _OverlayMeasurements[measurement.Uuid].Item1.MergeWith(measurement);
      }

      // MeasurementCreated is raised when any measurement in the batch was new, otherwise
      // MeasurementChanged, even for an empty array.
      RaiseChangeStatusChanged(isNewMeasurement ? MeasurementStoreChangeType.MeasurementCreated : MeasurementStoreChangeType.MeasurementChanged);
    }

    /// <summary>
    /// A null value or null attributes make the length comparison false, so such characteristics
    /// are invalid.
    /// </summary>
    bool IsValidMeasurementValue(DataCharacteristic ch) => _InspectionPlanService.GetEntity(ch.Uuid) != null && ch.Value?.Attributes?.Length > 0;

    /// <summary>
    /// Checks if the measurement is changed compared to the base measurement.
    /// </summary>
    /// <param name="meas">Measurement object.</param>
    /// <returns>true if difference found.</returns>
    bool IsChangedMeasurement(Measurement meas)
    {
      if (meas == null)
      {
        return false;
      }

      // A measurement missing from the base layer counts as changed; otherwise attribute counts
      // are compared, then each attribute against the base value for its key.
      if (!_BaseMeasurements.TryGetValue(meas.Uuid, out var baseMeas))
      {
        return true;
      }

      var result = baseMeas == null || baseMeas.AttributesCount != meas.AttributesCount;
      if (!result)
      {
        foreach (var measurementAttributeValue in meas.Attributes)
        {
          result = !Equals(measurementAttributeValue.Value, baseMeas.GetValue(measurementAttributeValue.Key));
          if (result)
          {
            break;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Checks if the value is changed compared to the base value.
    /// </summary>
    /// <param name="value">MeasurementValue object.</param>
    /// <returns>true if difference found.</returns>
    bool IsChangedValue(MeasurementValue value)
    {
      if (value == null)
      {
        return false;
      }

      // The dictionary indexer throws when the base lacks this measurement. HasChanges avoids this
      // because IsChangedMeasurement already returns true for such measurements and the or
      // short-circuits.
      var baseMeas = _BaseMeasurements[value.MeasurementUuid];
      if (baseMeas == null)
      {
        return true;
      }

      var baseValue = baseMeas[value.Characteristic.Uuid];
      if (baseValue == null)
      {
        // A characteristic absent from the base counts as changed only if it has a non-null
        // attribute.
        return value.AttributesCount <= 0 ? false : value.Attributes.Any(att => att.Value != null);
      }

      if (!Equals(baseValue.Value, value.Value))
      {
        return true;
      }

      if (baseValue.AttributesCount != value.AttributesCount)
      {
        return true;
      }

      // With equal value and attribute count, any attribute differing from the base entry under
      // the same key counts as a change.
      return value.Attributes.Any(att => !Equals(att.Value, baseValue[att.Key]));
    }

    /// <inheritdoc />
    public IEnumerator<Measurement> GetEnumerator()
    {
      // Only base measurements are enumerated; overlay edits and uncommitted new measurements are
      // not included.
      return _BaseMeasurements.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  /// <summary>
  /// This is a measurement document that contains attributes and measurement values.
  /// </summary>
  [DebuggerDisplay("Measurement [{ValueCount} values; {AttributesCount} attributes]")]
  public class Measurement : AttributeCollection
  {
    #region Private Members

    /// <summary>
    /// Keyed by characteristic uuid, so a measurement holds at most one value per characteristic;
    /// null means no values were ever set.
    /// </summary>
    private IDictionary<Guid, MeasurementValue> _Values;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public Measurement(Guid uuid) : this(uuid, Guid.Empty, DateTime.MinValue, DateTime.MinValue, null)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public Measurement(Guid uuid, Guid partUuid) : this(uuid, partUuid, DateTime.MinValue, DateTime.MinValue, null)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public Measurement(Guid uuid, Guid partUuid, MeasurementValue[] values, IEnumerable<AttributeValue> attributes = null) : this(uuid, partUuid, DateTime.MinValue, DateTime.MinValue, values, attributes)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public Measurement(Guid uuid, Guid partUuid, DateTime lastModified, DateTime created, MeasurementValue[] values = null, IEnumerable<AttributeValue> attributes = null) : base(attributes)
    {
      this.Uuid = uuid;
      this.PartUuid = partUuid;
      // Both times are stored as UTC; DateTime.MinValue with Unspecified kind is converted as if
      // it were local time.
      this.LastModified = lastModified.ToUniversalTime();
      this.Created = created.ToUniversalTime();
      // A null array becomes an empty dictionary, so a measurement built from a constructor
      // reports zero values rather than a null collection.
      this.Values = values ?? new MeasurementValue[0];
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Can be used to access a value by the uuid of its characteristic.
    /// </summary>
    /// <param name="characteristicUuid">the uuid of the characteristic</param>
    public MeasurementValue this[Guid characteristicUuid]
    {
      get
      {
        MeasurementValue measurementValue = null;
        // Returns null both for an unknown characteristic and when no values are held, so callers
        // cannot tell the two apart.
        this._Values?.TryGetValue(characteristicUuid, out measurementValue);
        return measurementValue;
      }
    }

    /// <summary>
    /// This is a collection that contains zero or multiple <see cref="MeasurementValue"/> items.
    /// </summary>
    public MeasurementValue[] Values
    {
      // Returns a fresh array each call; changing it does not change the measurement, and the
      // order follows the dictionary.
      get => this._Values?.Values.ToArray() ?? new MeasurementValue[0];

      private set
      {
        this._Values = null;

        if (value == null)
        {
          return;
        }

        // A later value for the same characteristic uuid replaces an earlier one, so duplicates in
        // the input keep only the last.
        this._Values = new System.Collections.Generic.Dictionary<Guid, MeasurementValue>();

        foreach (MeasurementValue measurementValue in value)
        {
          // Values with no characteristic are dropped because there is no key to store them under.
          if (measurementValue?.Characteristic is null)
          {
            continue;
          }

          this._Values[measurementValue.Characteristic.Uuid] = measurementValue;
        }
      }
    }

    /// <summary>
    /// Only available if <see cref="AttributeCollection.InitializeStandardAttributes"/> was called before!
    /// <para>Gets the time of the measurement.</para>
    /// <para>Sets the time of the measurement.</para>
    /// </summary>
    public DateTime? Time
    {
      get => this.GetDate(4);

      set
      {
        // Setting null is ignored, so the time attribute can never be cleared through this
        // property.
        if (value is null)
        {
          return;
        }

        this.MergeAttributes(new AttributeValue[]
                             {
                               new AttributeValue(4, value)
                             });
      }
    }

    /// <summary>
    /// The unique id of the measured part.
    /// </summary>
    public Guid PartUuid { get; }

    /// <summary>
    /// A unique id. Each measurement in the database has a unique id and each measurement of a version has an unique id.
    /// </summary>
    public Guid Uuid { get; }

    /// <summary>
    /// Date of last modification, is set automatically.
    /// </summary>
    public DateTime LastModified { get; private set; }

    /// <summary>
    /// Creation time, is set automatically.
    /// </summary>
    public DateTime Created { get; private set; }

    /// <summary>
    /// Amount of value. 
    /// </summary>
    public int ValueCount => this._Values?.Count ?? 0;

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns a web foundation measurement without characteristic values.
    /// </summary>
    /// <returns>web foundation measurement without characteristic values</returns>
    public SimpleMeasurement ToSimpleMeasurement()
    {
      return new SimpleMeasurement
      {
        Uuid = this.Uuid,
        PartUuid = this.PartUuid,
        Attributes =
          AttributeConverter.Convert(this.Attributes.Select(a => new AttributeValue(a.Key, a.Value)).ToArray()),
        Created = this.Created,
        LastModified = this.LastModified
      };
    }

    /// <summary>
    /// Returns a web foundation measurement with all necessary attributes.
    /// </summary>
    /// <returns>web foundation measurement with all necessary attributes</returns>
    public DataMeasurement ToDataMeasurement()
    {
      // Characteristic, version and timestamp are copied from each value, and its attributes
      // become the data value.
      System.Collections.Generic.List<DataCharacteristic> characteristcis = new System.Collections.Generic.List<DataCharacteristic>();

      // ValueCount is zero when the dictionary is null, so this guard keeps the projection below
      // from touching a missing dictionary.
      if (this.ValueCount > 0)
      {
        characteristcis.AddRange(
          this._Values.Values.Select(v => new DataCharacteristic
                                          {
                                            Uuid = v.Characteristic.Uuid,
                                            Version = v.Characteristic.Version,
                                            Timestamp = v.Characteristic.Timestamp,
                                            Value = new DataValue(
                                              AttributeConverter.Convert(
                                                v.Attributes.Select(a => new AttributeValue(a.Key, a.Value))
                                                 .ToArray()))
                                          }));
      }

      // Both timestamps are set to the current UTC time instead of this measurement's LastModified
      // and Created, so every conversion carries a new time.
      DataMeasurement dataMeasurement = new DataMeasurement
                                        {
                                          Uuid = this.Uuid,
                                          PartUuid = this.PartUuid,
                                          LastModified = DateTime.UtcNow,
                                          Created = DateTime.UtcNow,
                                          Attributes =
                                            AttributeConverter.Convert(this.Attributes.Select(a =>
                                                                                                new
                                                                                                  AttributeValue(
                                                                                                    a.Key,
                                                                                                    a.Value)).ToArray())
                                        };
      dataMeasurement.Characteristics = characteristcis.ToArray();

      return dataMeasurement;
    }

    /// <summary>
    /// Merges attributes a <see cref="Measurement"/> with the given one. 
    /// This can be used to synchronize a list of cached documents with a list of documents from the server.
    /// The values of the measurements based on last write wins.
    /// </summary>
    /// <param name="measurement">document that was part of a document list query</param>
    public void MergeWith(Measurement measurement)
    {
      // Merging only makes sense for the same document; values from another measurement would be
      // attached under the wrong uuid.
      if (measurement.Uuid != this.Uuid)
      {
        throw new System.InvalidOperationException("Only measurements with the same uuid can be merged!");
      }

      // The server copy's timestamps overwrite the cached ones, even when they are older.
      this.LastModified = measurement.LastModified;
      this.Created = measurement.Created;

      this.MergeAttributes(measurement.Attributes);

      // An update with no values keeps every cached value; values are never removed by a merge.
      if (measurement.ValueCount == 0)
      {
        return;
      }

      this._Values = this._Values ?? new System.Collections.Generic.Dictionary<Guid, MeasurementValue>();

      foreach (MeasurementValue newMeasurementValue in measurement.Values)
      {
        MeasurementValue measurementValue;

        // An unknown characteristic is added by reference, so the incoming value object is then
        // shared with the other measurement.
        if (!this._Values.TryGetValue(newMeasurementValue.Characteristic.Uuid, out measurementValue))
        {
          this._Values[newMeasurementValue.Characteristic.Uuid] = newMeasurementValue;
        }
        else
        {
          // Attributes are merged into the existing value before any replacement, so the copy
          // below keeps the merged attributes.
          measurementValue.MergeAttributes(newMeasurementValue.Attributes);

          // delete old characteristic
          if (measurementValue.Characteristic.Timestamp != newMeasurementValue.Characteristic.Timestamp)
          {
            MeasurementValue copy = new MeasurementValue(measurementValue.MeasurementUuid,
                                                         newMeasurementValue.Characteristic,
                                                         measurementValue.Attributes.ToArray());

            this._Values[newMeasurementValue.Characteristic.Uuid] = copy;
          }
        }
      }
    }

    /// <summary>
    /// Clones this measurement and all underlying values. 
    /// Changes to the cloned document have no influence on the original document.
    /// </summary>
    public Measurement Clone()
    {
      // Values are cloned one by one; attributes go through the constructor's base, which builds
      // this copy's own collection from them.
      return new Measurement(this.Uuid,
                             this.PartUuid,
                             this.LastModified,
                             this.Created,
                             this.Values.Select(v => v.Clone()).ToArray(),
                             this.Attributes);
    }

    #endregion
  }
}

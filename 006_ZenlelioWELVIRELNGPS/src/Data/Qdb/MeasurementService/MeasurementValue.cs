using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  /// <summary>
  /// Measurement value.
  /// </summary>
  [Serializable]
  [System.Diagnostics.DebuggerDisplay("Value [{Characteristic} = {Value}]")]
  public class MeasurementValue : AttributeCollection
  {
    private double? _Value;

    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementValue"/> class.
    /// </summary>
    /// <param name="measurementUuid">Measurement Uuid.</param>
    /// <param name="characteristic">Characteristic.</param>
    /// <param name="value">Value.</param>
    public MeasurementValue(Guid measurementUuid, IInspectionPlanEntity characteristic, double? value)
    {
      MeasurementUuid = measurementUuid;
      Characteristic = characteristic;
      Value = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementValue"/> class.
    /// </summary>
    /// <param name="measurementUuid">Measurement Uuid.</param>
    /// <param name="value">Value.</param>
    public MeasurementValue(Guid measurementUuid, MeasurementValue value)
      : base(value)
    {
      MeasurementUuid = measurementUuid;
      Characteristic = value.Characteristic;
      Value = value.Value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementValue"/> class.
    /// </summary>
    /// <param name="baseValue">Base MeasurementValue.</param>
    /// <param name="value">Value.</param>
    public MeasurementValue(MeasurementValue baseValue, double? value)
      : base(baseValue)
    {
      MeasurementUuid = baseValue.MeasurementUuid;
      Characteristic = baseValue.Characteristic;
      Value = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementValue"/> class.
    /// </summary>
    /// <param name="measurementUuid">Measurement Uuid.</param>
    /// <param name="characteristic">Characteristic.</param>
    /// <param name="attributes">Attributes.</param>
    public MeasurementValue(Guid measurementUuid, IInspectionPlanEntity characteristic, AttributeValue[] attributes = null)
      : base(attributes)
    {
      MeasurementUuid = measurementUuid;
      Characteristic = characteristic;
      // The cached value is read from attribute key 1. It is null when that attribute is missing
      // or is not a double.
      _Value = this[1] as double?;
    }

    /// <summary>
    /// Gets measurement Uuid.
    /// </summary>
    public Guid MeasurementUuid { get; }

    /// <summary>
    /// Gets characteristic.
    /// </summary>
    public IInspectionPlanEntity Characteristic { get; }

    /// <summary>
    /// Gets or sets value.
    /// </summary>
    public double? Value
    {
      get { return _Value; }
      private set
      {
        // Writes the attribute first so both copies agree. The setter is private, so Value changes
        // from outside only through the attributes.
        this[1] = value;
        _Value = value;
      }
    }

    /// <inheritdoc />
    protected override void OnAttributesChanged()
    {
      // Keeps the cache in step when attributes change directly, including a change to key 1.
      _Value = this[1] as double?;
    }
    
    /// <summary>
    /// Clone.
    /// </summary>
    /// <returns>Copy of the current object.</returns>
    public MeasurementValue Clone()
    {
      // The copy gets its Value from the copied key 1 attribute, not from the field.
      return new MeasurementValue(MeasurementUuid, Characteristic, Attributes.ToArray());
    }
  }
}

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Calculation;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  /// <summary>
  /// This class is used to group a measurement with the measurement values and information about how to handle them.
  /// </summary>
  public class MeasurementValueContainer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementValueContainer"/> class.
    /// </summary>
    /// <param name="measurement"><see cref="Measurement"/></param>
    /// <param name="values">Optional <see cref="MeasurementValue"/>.</param>
    /// <param name="isReferenceMeasurement">Is reference measurement.</param>
    public MeasurementValueContainer(Measurement measurement, MeasurementValue[] values = null, bool isReferenceMeasurement = false)
    {
      // The measurement is stored as given. A null measurement is not rejected.
      Measurement = measurement;
      // Values is never null. A missing array becomes empty, so callers can enumerate it without a
      // check.
      Values = values ?? new MeasurementValue[0];
      IsReferenceMeasurement = isReferenceMeasurement;
    }
    /// <summary>
    /// Gets the measurement.
    /// </summary>
    public Measurement Measurement { get; }

    /// <summary>
    /// Gets the measurement values.
    /// </summary>
    public MeasurementValue[] Values { get; }

    /// <summary>
    /// Gets a value indicating whether is reference measurement.
    /// </summary>
    public bool IsReferenceMeasurement { get; }
  }
}

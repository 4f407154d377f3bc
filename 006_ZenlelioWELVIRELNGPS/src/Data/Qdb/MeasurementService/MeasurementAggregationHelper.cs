using System;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  /// <summary>
  /// Extension methods for aggregated values of a <see cref="MeasurementValue"/>.
  /// </summary>
  public static class MeasurementAggregationHelper
  {
    /// <summary>
    /// Gets the aggregated color value.
    /// </summary>
    /// <param name="value">the measurement value</param>
    /// <returns>returns the aggregated color value</returns>
    public static PageStatusFlag GetAggregatedStatusColor(this MeasurementValue value)
    {
      // A value with no aggregated count, or a null value, shows no status at all, even if the OOT
      // or OOW counts are set.
      if (value.GetAggregatedValueCount() == 0)
      {
        return PageStatusFlag.None;
      }

      // Out of tolerance has priority over a warning: one OOT entry makes the whole value an
      // error.
      if (value.GetAggregatedOOTCount() > 0)
      {
        return PageStatusFlag.Error;
      }

      if (value.GetAggregatedOOWCount() > 0)
      {
        return PageStatusFlag.Warning;
      }

      return PageStatusFlag.Ok;
    }

    /// <summary>
    /// Gets the aggregated value count.
    /// </summary>
    /// <param name="value">the measurement value</param>
    /// <returns>returns the aggregated value count</returns>
    public static int GetAggregatedValueCount(this MeasurementValue value)
    {
      // A null value or a missing attribute counts as zero.
      return value?.GetInteger(21010) ?? 0;
    }

    /// <summary>
    /// Gets the aggregated OK count.
    /// </summary>
    /// <param name="value">the measurement value</param>
    /// <returns>returns the aggregated OK count</returns>
    public static int GetAggregatedOKCount(this MeasurementValue value)
    {
      // Clamped at zero so inconsistent counts never give a negative result, e.g. 5 values, 2 OOW
      // and 4 OOT give 0, not -1.
      return Math.Max(0, value.GetAggregatedValueCount() - value.GetAggregatedOOWCount() - value.GetAggregatedOOTCount());
    }

    /// <summary>
    /// Gets the aggregated OOW count.
    /// </summary>
    /// <param name="value">the measurement value</param>
    /// <returns>returns the aggregated OOW count</returns>
    public static int GetAggregatedOOWCount(this MeasurementValue value)
    {
      return value?.GetInteger(21011) ?? 0;
    }

    /// <summary>
    /// Gets the aggregated OOT count.
    /// </summary>
    /// <param name="value">the measurement value</param>
    /// <returns>returns the aggregated OOT count</returns>
    public static int GetAggregatedOOTCount(this MeasurementValue value)
    {
      return value?.GetInteger(21012) ?? 0;
    }
  }
}

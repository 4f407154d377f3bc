/*
 * Exposes a measurement value and its grouped measurement, and produces the tooltip entries
 * describing them.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
  public interface IMeasurementValueTooltipProvider
  {
    IEnumerable<ITooltipEntry> CreateTooltipEntries();

    MeasurementValue Value { get; }
    GroupedMeasurement Measurement { get; }
  }
}

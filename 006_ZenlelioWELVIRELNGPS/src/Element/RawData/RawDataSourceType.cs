/*
 * Combinable flags for raw data source levels: powers of two, so Part | Measurement gives 5 and 0
 * means none.
 */
using System;
using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.RawData
{
  [Flags]
  [TypeConverter(typeof(LocalizableEnumConverter))]
  public enum RawDataSourceType
  {
    None = 0,
    Part = 1,
    Characteristic = 2,
    Measurement = 4,
    Value = 8
  }
}

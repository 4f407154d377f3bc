using System;
using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element
{
  /// <summary>
  /// Defines the text appearance on the x axis of a chart on the PrintOut.
  /// </summary>
  [Serializable]
  [TypeConverter(typeof(LocalizableEnumConverter))]
  [EnumPropertyMetadata(ResourceType = typeof(StringOrientation))]
  public enum StringOrientation
  {
    /// <summary>
    /// Horizontal is 0 and the default; keep the order because values may be serialized.
    /// </summary>
    Horizontal,
    Vertical
  }
}

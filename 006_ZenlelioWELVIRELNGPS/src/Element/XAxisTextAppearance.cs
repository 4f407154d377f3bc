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
  [EnumPropertyMetadata(ResourceType = typeof(XAxisTextAppearance))]
  public enum XAxisTextAppearance : byte
  {
    /// <summary>
    /// Backed by a byte, with ShortText as 0 and the default.
    /// </summary>
    ShortText,
    LongText,
    Numbered
  }
}

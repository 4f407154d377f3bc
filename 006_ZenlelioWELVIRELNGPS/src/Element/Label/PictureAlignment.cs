using System;
using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
  /// <summary>
  /// Defines a collection of identifiers to indicate the alignment of a picture on a label.
  /// </summary>
  [Serializable]
	[TypeConverter(typeof(LocalizableEnumConverter))]
  public enum PictureAlignment
  {
    /// <summary>
    /// Text in the label is aligned on the left edge of the label.
    /// </summary>
    Left,

    /// <summary>
    /// Text in the label is aligned in the center of the label.
    /// </summary>
    Center,

    /// <summary>
    /// Text in the label is aligned on the right edge of the label.
    /// </summary>
    Right
  }
}

using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element
{
  /// <summary>
  /// Defines the source of an image.
  /// </summary>
  [TypeConverter(typeof(LocalizableEnumConverter))]
  public enum ImageSourceType : byte
  {
    /// <summary>
    /// The underlying type is byte, so values must stay within 0 to 255.
    /// </summary>
    Image = 0,
    SelritraImage,
    CadModel
  }
}

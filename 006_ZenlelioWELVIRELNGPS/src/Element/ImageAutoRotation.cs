using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element
{
  /// <summary>
  /// Defines the automatic rotation of an image.
  /// </summary>
  [TypeConverter(typeof(LocalizableEnumConverter))]
  [EnumPropertyMetadata(ResourceType = typeof(ImageAutoRotation))]
  public enum ImageAutoRotation
  {
    /// <summary>
    /// Zero means no rotation, which is also the default value of the enum.
    /// </summary>
    None = 0,
    Left,
    Right
  }
}

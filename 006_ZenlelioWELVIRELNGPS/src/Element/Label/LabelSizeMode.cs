using System;

using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
  /// <summary>
  /// Defines the mode for automatic resizing of the label.
  /// </summary>
  [Serializable]
  [EnumPropertyMetadata(ResourceType = typeof(LabelSizeMode))]
	public enum LabelSizeMode
	{
		/// <summary>
		/// None is 0, so no automatic sizing takes place unless a mode is set.
		/// </summary>
		None = 0,
    /// <summary>
    /// Automatically resizes the <see cref="Element.Size"/> to fit the text.
    /// Number of new lines cannot be changed.
    /// Auto wrapping is disabled.
    /// </summary>
    AutoSizeText,
    /// <summary>
    /// Automatically resizes the <see cref="Element.Size"/> to fit the text height (not the text width).
    /// You can use it to additionally let this label automatically adjust after a parent, if you have
    /// auto-wrapping enabled (like in <see cref="Table"/>).
    /// </summary>
    AutoSizeTextHeight,
		/// <summary>
		/// Automatically adapts <see cref="Text" /> to fit the current <see cref="Element.Size" /> and
		/// automatically enables auto-wrapping.
		/// </summary>
		AutoSizeLabel,
	}
}

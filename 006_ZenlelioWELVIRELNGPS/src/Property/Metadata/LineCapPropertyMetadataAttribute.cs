using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Metadata for <see cref="LineCap"/>.
	/// </summary>
	public class LineCapPropertyMetadataAttribute: Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.PropertyMetadataAttribute
	{
		/// <summary>
		/// Gets or sets if the line cap is displayed mirrored or not.
		/// </summary>
		public bool Mirrored { get; set; } = false;
	}
}

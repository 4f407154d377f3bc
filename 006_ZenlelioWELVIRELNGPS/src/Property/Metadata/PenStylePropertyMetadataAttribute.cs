using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Metadata for a pen style property.
	/// </summary>
	public class PenStylePropertyMetadataAttribute : Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.PropertyMetadataAttribute
	{
		/// <summary>
		/// Gets or sets if the pen color can be edited.
		/// </summary>
		public bool CanEditColor { get; set; } = true;
	}
}

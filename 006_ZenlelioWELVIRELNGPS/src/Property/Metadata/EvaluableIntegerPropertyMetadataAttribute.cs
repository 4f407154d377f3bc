using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Defines metadata of a property.
	/// </summary>
	public class EvaluableIntegerPropertyMetadataAttribute : EvaluablePropertyMetadataAttribute, INumericPropertyMetadata
	{
		/// <inheritdoc />
		public double MinValue { get; set; }

		/// <inheritdoc />
		public double MaxValue { get; set; }

		/// <inheritdoc />
		public string Format { get; set; } = "G";

		/// <inheritdoc />
		public string EditFormat { get; set; } = "G";

		/// <inheritdoc />
		public double Step { get; set; } = 1;
	}
}

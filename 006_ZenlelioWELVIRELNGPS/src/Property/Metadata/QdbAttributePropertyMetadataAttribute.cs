using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Defines metadata for a property of type <see cref="Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.QdbAttribute"/>.
	/// </summary>
	public class QdbAttributePropertyMetadataAttribute : PropertyMetadataAttribute
	{
		#region Properties
		/// <summary>
		/// Gets or sets the filter entity type.
		/// </summary>
		/// <value>
		/// The filter entity type.
		/// </value>
		public Entity Entity { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the selection of the data stream is limited to catalogues or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if the selection of the data stream is limited to catalogues; otherwise, <c>false</c>.
		/// </value>
		public bool CatalogsOnly { get; set; } = false;

		/// <summary>
		/// Gets or sets a value indicating whether the property supports <see langword="null"/> value or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if the property supports <see langword="null"/> value; otherwise, <c>false</c>.
		/// </value>
		public bool SupportNone { get; set; } = false;
		#endregion
	}
}

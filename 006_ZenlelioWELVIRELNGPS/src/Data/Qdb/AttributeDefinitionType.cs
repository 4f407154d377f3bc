using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	/// <summary>
	/// The different types that can be used in datasources.
	/// </summary>
	public enum AttributeDefinitionType {
		/// <summary>
		/// A text field.
		/// </summary>
		AlphaNumeric,

		/// <summary>
		/// An integer field.
		/// </summary>
		Integer,

		/// <summary>
		/// A floating point field.
		/// </summary>
		Float,

		/// <summary>
		/// A date field.
		/// </summary>
		Date,

		/// <summary>
		/// A catalogue field.
		/// </summary>
		Catalog
	}
}

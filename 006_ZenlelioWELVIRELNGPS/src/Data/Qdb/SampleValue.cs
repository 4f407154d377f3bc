using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>Sample value data container for cataloge converter.</summary>
	public class SampleValue
	{
		/// <summary>
		/// Creates an instance of the <see cref="SampleValue"/> class.
		/// </summary>
		public SampleValue() { }

		/// <summary>
		/// Creates an instance of the <see cref="SampleValue"/> class.
		/// </summary>
		public SampleValue( string value, string text )
		{
			// Neither argument is checked; both may be null.
			Value = value;
			Text = text;
		}

		/// <summary>
		/// Creates an instance of the <see cref="SampleValue"/> class.
		/// </summary>
		public SampleValue( CatalogEntryDescription entry )
		{
			// entry must not be null. Text is its display form; Value is the key formatted with
			// the invariant culture so it does not change with the current culture.
			CatalogEntryDescription = entry;
			Text = entry.ToString();
			Value = entry.Entry.Key.ToString( CultureInfo.InvariantCulture );
		}

		/// <summary>Gets the value.</summary>
		public String Value { get; }

		/// <summary>Gets the visual representation.</summary>
		public String Text { get; }

		/// <summary>Gets the catalog as <see cref="CatalogEntryDescription"/>.</summary>
		public CatalogEntryDescription CatalogEntryDescription { get; }
	}
}

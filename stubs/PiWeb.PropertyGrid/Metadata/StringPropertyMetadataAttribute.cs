// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.StringPropertyMetadataAttribute:
// settings of a text editor.
using System;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	public class StringPropertyMetadataAttribute : PropertyMetadataAttribute
	{
		public bool HasMultilineSupport { get; set; }

		/// <summary>The editor grows with its text.</summary>
		public bool AutoGrow { get; set; }

		/// <summary>Checks a text before it is written; a text it refuses is replaced by <see cref="FallbackValue"/>.</summary>
		public Predicate<string> Validator { get; set; }

		public string FallbackValue { get; set; }
	}
}

// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.PropertyMetadataAttribute: the
// metadata of a property, given on the property (or its type); base of the typed metadata attributes.
using System;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	[AttributeUsage(AttributeTargets.All, Inherited = true)]
	public class PropertyMetadataAttribute : Attribute, IPropertyMetadata
	{
		private object _Default;
		private bool _HasDefault;

		public object Default
		{
			get => _Default;
			set
			{
				_Default = value;
				_HasDefault = true;
			}
		}

		public bool HasDefault => _HasDefault;

		/// <summary>The type whose resources hold the texts of the editor.</summary>
		public Type ResourceType { get; set; }

		public int ColumnCount { get; set; } = 1;

		public bool ShowText { get; set; } = true;

		public CommitBehavior CommitBehavior { get; set; }
	}
}

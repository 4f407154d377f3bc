// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.PropertyGrid.EditorPropertyAttribute: marks a property
// (or a type) as shown in the property grid and tells how.
using System;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
	public class EditorPropertyAttribute : Attribute
	{
		/// <summary>The view model type that edits the property; null picks one by the property type.</summary>
		public Type PresenterType { get; set; }

		public EditorPropertyEntryType EntryType { get; set; }

		/// <summary>True when a change of the property rebuilds the editors.</summary>
		public bool RefreshEditorOnChange { get; set; }

		/// <summary>Sort key of the entry; entries with equal positions are sorted by name.</summary>
		public int Position { get; set; }

		public bool CanCollapseChildren { get; set; } = true;
	}
}

// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.PropertyGrid.CompositeEditorPropertyAttribute: one grid
// entry that edits several properties together; the members are named by their descriptor keys.
using System;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public class CompositeEditorPropertyAttribute : EditorPropertyAttribute
	{
		public CompositeEditorPropertyAttribute(params string[] properties)
		{
			Properties = properties ?? new string[0];
		}

		/// <summary>Keys of the member descriptors; a dotted key ("A.B") names entry B of property A.</summary>
		public string[] Properties { get; set; }

		/// <summary>Key of the member whose editor heads the group.</summary>
		public string GroupProperty { get; set; }

		public bool SortChildren { get; set; } = true;

		public bool CollapseChildrenByDefault { get; set; }

		public bool AddChildrenOfParent { get; set; }
	}
}

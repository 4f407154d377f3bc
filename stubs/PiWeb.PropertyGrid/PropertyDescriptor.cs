// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor: describes one grid entry:
// the property it edits, its texts, category, editor settings and metadata.
using System;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public class PropertyDescriptor
	{
		/// <param name="propertyName">The property of the edited objects, or the key of an entry that has none (a group).</param>
		/// <param name="propertyType">The type of the edited value, if the entry edits one.</param>
		public PropertyDescriptor(string propertyName, Type propertyType = null)
		{
			PropertyName = propertyName;
			PropertyType = propertyType;
			Name = propertyName;
		}

		public string PropertyName { get; }

		public Type PropertyType { get; }

		public string Name { get; set; }

		public string Description { get; set; }

		public PropertyCategory Category { get; set; }

		public EditorPropertyAttribute EditorProperties { get; set; }

		public IPropertyMetadata Metadata { get; set; }

		public bool IsVisible { get; set; } = true;

		/// <summary>True when the value belongs to the style that is copied between elements.</summary>
		public bool IsStyleProperty { get; set; } = true;

		/// <summary>Makes the connector of the entry from the connector of the edited objects, instead of the property of that name.</summary>
		public Func<IPropertyConnector, PropertyDescriptor, IPropertyConnector> CustomConnectProperties { get; set; }

		/// <summary>The key of the group entry that a composite attribute on the property makes.</summary>
		public static string GroupName(string propertyName)
		{
			return propertyName + "_Group";
		}
	}
}

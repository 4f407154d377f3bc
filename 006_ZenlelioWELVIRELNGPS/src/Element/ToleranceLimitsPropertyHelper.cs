using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Fills the property grid groups of tolerance limits.
	/// </summary>
	public static class ToleranceLimitsPropertyHelper
	{
		/// <summary>
		/// Adds the given properties to the group of the limit, after its members; nothing happens
		/// where the limit has no group.
		/// </summary>
		public static void AppendGroupProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors, WellKnownToleranceLimits limit, IEnumerable<string> properties)
		{
			if (propertyDescriptors == null || properties == null)
				return;

			if (!propertyDescriptors.TryGetValue(ToleranceLimitsPlotHelper.GetGroupName(limit), out var group)
				|| !(group.EditorProperties is CompositeEditorPropertyAttribute composite))
				return;

			composite.Properties = composite.Properties.Concat(properties.Where(property => !composite.Properties.Contains(property))).ToArray();
		}
	}
}

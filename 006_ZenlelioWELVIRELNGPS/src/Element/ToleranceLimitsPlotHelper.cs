using System;
using System.Collections.Generic;
using Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Property grid entries of the tolerance limits that a plot shows; the class also holds the
	/// texts of its limit pens.
	/// </summary>
	public static class ToleranceLimitsPlotHelper
	{
		/// <summary>
		/// The key of the group entry of a limit.
		/// </summary>
		public static string GetGroupName(WellKnownToleranceLimits limit)
		{
			return PropertyDescriptor.GroupName("ToleranceLimits_" + limit);
		}

		/// <summary>
		/// The entries for one limit: a group headed by the property that switches the limit on
		/// (<paramref name="showLimitName"/>), named after the limit. The group is the last entry;
		/// <see cref="ToleranceLimitsPropertyHelper.AppendGroupProperties"/> adds further members.
		/// </summary>
		public static IEnumerable<PropertyDescriptor> CreateLimitGroupProperty(ToleranceLimits limit, string category, int position, string showLimitName)
		{
			if (limit == null)
				throw new ArgumentNullException(nameof(limit));

			yield return new PropertyDescriptor(GetGroupName(limit.WellKnownLimitKey))
			{
				Name = limit.Name,
				Description = ResourceHelper.Format(typeof(ToleranceLimitsPlotHelper), "LimitGroup", limit.Name),
				Category = category,
				EditorProperties = new CompositeEditorPropertyAttribute(showLimitName)
				{
					Position = position,
					GroupProperty = showLimitName,
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			};
		}
	}
}

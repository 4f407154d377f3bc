// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyCategory: the category a grid entry is
// listed under, with its sort index.
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public class PropertyCategory
	{
		public PropertyCategory(string name, int index = 0)
		{
			Name = name;
			Index = index;
		}

		/// <summary>Takes the (localized) category text of the attribute.</summary>
		public PropertyCategory(CategoryAttribute attribute)
			: this(attribute?.Category)
		{
		}

		public string Name { get; }

		public int Index { get; }

		/// <summary>The category of the key, with its text from the resources of <see cref="WellKnownCategories"/>.</summary>
		public static implicit operator PropertyCategory(string name)
		{
			return name == null ? null : new PropertyCategory(ResourceHelper.Get(typeof(WellKnownCategories), name));
		}

		public override bool Equals(object obj)
		{
			return obj is PropertyCategory other && other.Name == Name;
		}

		public override int GetHashCode()
		{
			return Name?.GetHashCode() ?? 0;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}

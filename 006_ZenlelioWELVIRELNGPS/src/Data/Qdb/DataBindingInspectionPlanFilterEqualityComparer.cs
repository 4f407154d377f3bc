/*
 * Equality comparer for Filter that treats two distinct filters as equal only in a narrow case:
 * both use DontUseVisiblePaths, neither has virtual attribute filters, and root, characteristic
 * name, path and criteria sequences all match.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class DataBindingInspectionPlanFilterEqualityComparer : IEqualityComparer<Filter>
	{
		public bool Equals(Filter x, Filter y)
		{
			if (x == null && y == null || ReferenceEquals(x, y))
			{
				return true;
			}

			if (x == null || y == null)
			{
				return false;
			}

			// Any other filter mode, or any virtual attribute filter, makes distinct instances
			// unequal even when every other field matches.
			return x.FilterMode == FilterMode.DontUseVisiblePaths &&
				   x.FilterMode == y.FilterMode &&
				   x.VirtualAttributeFilters.Length == 0 &&
				   x.VirtualAttributeFilters.Length == y.VirtualAttributeFilters.Length &&
				   Equals(x.Root, y.Root) &&
				   Equals(x.CharacteristicName, y.CharacteristicName) &&
				   Equals(x.CharacteristicPath, y.CharacteristicPath) &&
				   x.CharacteristicCriterias.SequenceEqual(y.CharacteristicCriterias);
		}

		public int GetHashCode(Filter obj)
		{
			// A null Root contributes 1, and the criteria contribute only their count.
			return obj.FilterMode.GetHashCode() ^
				   (obj.Root?.GetHashCode() ?? 1) ^
				   obj.CharacteristicName.GetHashCode() ^
				   obj.CharacteristicPath.GetHashCode() ^
				   obj.CharacteristicCriterias.Length;
		}
	}
}

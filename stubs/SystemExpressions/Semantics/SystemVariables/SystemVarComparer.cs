// Stand-in for the outside expression library: compares system variables by name and parameter count.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public class SystemVarComparer : IEqualityComparer<SystemVar>
	{
		public static readonly SystemVarComparer Instance = new SystemVarComparer();

		public bool Equals(SystemVar x, SystemVar y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null)
				return false;
			return x.Name == y.Name && x.ParameterInfos.Length == y.ParameterInfos.Length;
		}

		public int GetHashCode(SystemVar obj)
		{
			return obj == null ? 0 : obj.Name.GetHashCode() * 397 ^ obj.ParameterInfos.Length;
		}
	}
}

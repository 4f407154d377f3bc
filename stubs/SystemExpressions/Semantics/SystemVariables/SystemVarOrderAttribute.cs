// Stand-in for the outside expression library: the ordering priority of a variable or an example inside its category.
using System;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	/// <summary>
	/// Lower priorities come first.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
	public class SystemVarOrderAttribute : Attribute, IComparable<SystemVarOrderAttribute>
	{
		public static readonly SystemVarOrderAttribute Priority0 = new SystemVarOrderAttribute(0);
		public static readonly SystemVarOrderAttribute Priority1000 = new SystemVarOrderAttribute(1000);
		public static readonly SystemVarOrderAttribute Priority2000 = new SystemVarOrderAttribute(2000);
		public static readonly SystemVarOrderAttribute Priority3000 = new SystemVarOrderAttribute(3000);
		public static readonly SystemVarOrderAttribute Priority4000 = new SystemVarOrderAttribute(4000);
		public static readonly SystemVarOrderAttribute Priority5000 = new SystemVarOrderAttribute(5000);
		public static readonly SystemVarOrderAttribute Priority6000 = new SystemVarOrderAttribute(6000);
		public static readonly SystemVarOrderAttribute Default = new SystemVarOrderAttribute(10000);

		public SystemVarOrderAttribute(int priority)
		{
			Priority = priority;
		}

		public int Priority { get; }

		public int CompareTo(SystemVarOrderAttribute other)
		{
			return Priority.CompareTo(other?.Priority ?? Default.Priority);
		}

		public override bool Equals(object obj)
		{
			return obj is SystemVarOrderAttribute other && other.Priority == Priority;
		}

		public override int GetHashCode()
		{
			return Priority;
		}

		public override string ToString()
		{
			return Priority.ToString();
		}
	}

	/// <summary>
	/// Orders of the category groups.
	/// </summary>
	public static class SystemVarOrdering
	{
		public const int Variables = 0;
		public const int Functions = 100;
	}
}

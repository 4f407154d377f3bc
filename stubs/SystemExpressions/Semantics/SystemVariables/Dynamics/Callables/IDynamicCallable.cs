// Stand-in for the outside expression library: a method of a publisher that computes a system variable.
using System.Reflection;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Callables
{
	public interface IDynamicCallable
	{
		/// <summary>
		/// The variable name.
		/// </summary>
		string Name { get; }

		MethodInfo Method { get; }

		/// <summary>
		/// The publisher instance, or null for a static method.
		/// </summary>
		object Target { get; }

		object Invoke(object[] arguments);
	}
}

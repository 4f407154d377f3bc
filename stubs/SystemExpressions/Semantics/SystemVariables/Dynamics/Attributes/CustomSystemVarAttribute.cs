// Stand-in for the outside expression library: attributes through which publishers adjust or leave out the
// variables that SystemVarParser makes of their methods.
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Callables;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes
{
	/// <summary>
	/// Changes a generated variable; class attributes apply first, then the method's.
	/// </summary>
	public abstract class CustomSystemVarAttribute : Attribute
	{
		public abstract void ModifySystemVar(SystemVar variable, IDynamicCallable callee);
	}

	/// <summary>
	/// Leaves out the variable of a method (or of all methods of a class) when <see cref="IsExcluded"/> says so.
	/// </summary>
	public abstract class SystemVariableSelectionAttribute : Attribute
	{
		public abstract bool IsExcluded(IDynamicCallable callable);
	}

	/// <summary>
	/// Marks the variable as internal (<see cref="SystemVar.Internal"/>): it is evaluated like any other but not offered to users.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class)]
	public class InternalAttribute : CustomSystemVarAttribute
	{
		public override void ModifySystemVar(SystemVar variable, IDynamicCallable callee)
		{
			variable.Internal = true;
		}
	}
}

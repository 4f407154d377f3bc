// Stand-in for the outside expression library: a set of system variables that expressions resolve names against.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public interface ISystemVarCollection : IEnumerable<SystemVar>
	{
		/// <summary>
		/// One variable per name: the default overload where one is marked, else the first one added.
		/// </summary>
		IEnumerable<SystemVar> DefaultVariables { get; }

		/// <summary>
		/// All overloads of the name; an empty list when the name is unknown.
		/// </summary>
		IList<SystemVar> GetVariables(string name);

		/// <summary>
		/// Any overload of the name, or null.
		/// </summary>
		SystemVar GetAnyVariable(string name);

		/// <summary>
		/// The overload of the name with the given parameter count, or null.
		/// </summary>
		SystemVar GetVariable(string name, int paramCount);
	}

	/// <summary>
	/// Something that offers system variables to expressions, together with the user data of the calls.
	/// </summary>
	public interface ISystemVarCollectionProvider
	{
		ISystemVarCollection SystemVariables { get; }

		object UserData { get; }
	}
}

// Stand-in for the outside expression library: a plain, ordered set of system variables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	/// <summary>
	/// Variables in the order they were added. Names are compared ordinally; a variable with the same name
	/// and parameter count as an earlier one replaces it.
	/// </summary>
	public class SystemVarCollection : ISystemVarCollection
	{
		private readonly List<SystemVar> _Variables = new List<SystemVar>();
		private readonly object _Lock = new object();

		public SystemVarCollection()
		{
		}

		public SystemVarCollection(IEnumerable<SystemVar> variables)
		{
			Add(variables);
		}

		public int Count
		{
			get
			{
				lock (_Lock)
					return _Variables.Count;
			}
		}

		public void Add(SystemVar variable)
		{
			if (variable == null)
				throw new ArgumentNullException(nameof(variable));

			lock (_Lock)
			{
				var index = _Variables.FindIndex(v => v.Name == variable.Name && v.ParameterInfos.Length == variable.ParameterInfos.Length);
				if (index >= 0)
					_Variables[index] = variable;
				else
					_Variables.Add(variable);
			}
		}

		/// <summary>
		/// Adds all overloads, e.g. those of one builder chain.
		/// </summary>
		public void Add(IEnumerable<SystemVar> variables)
		{
			if (variables == null)
				throw new ArgumentNullException(nameof(variables));

			foreach (var variable in variables.ToArray())
				Add(variable);
		}

		public bool Remove(SystemVar variable)
		{
			lock (_Lock)
				return _Variables.Remove(variable);
		}

		public void Clear()
		{
			lock (_Lock)
				_Variables.Clear();
		}

		public IEnumerable<SystemVar> DefaultVariables
		{
			get
			{
				return this.GroupBy(v => v.Name)
					.Select(g => g.FirstOrDefault(v => v.IsDefaultOverload) ?? g.First())
					.ToArray();
			}
		}

		public IList<SystemVar> GetVariables(string name)
		{
			lock (_Lock)
				return _Variables.Where(v => v.Name == name).ToList();
		}

		public SystemVar GetAnyVariable(string name)
		{
			lock (_Lock)
				return _Variables.FirstOrDefault(v => v.Name == name);
		}

		public SystemVar GetVariable(string name, int paramCount)
		{
			lock (_Lock)
				return _Variables.FirstOrDefault(v => v.Name == name && v.ParameterInfos.Length == paramCount);
		}

		public IEnumerator<SystemVar> GetEnumerator()
		{
			lock (_Lock)
				return _Variables.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

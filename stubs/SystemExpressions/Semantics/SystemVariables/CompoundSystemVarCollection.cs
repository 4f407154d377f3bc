// Stand-in for the outside expression library: several collections seen as one, the earlier ones first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public class CompoundSystemVarCollection : ISystemVarCollection
	{
		private readonly List<ISystemVarCollection> _Collections = new List<ISystemVarCollection>();
		private readonly object _Lock = new object();

		public CompoundSystemVarCollection(params ISystemVarCollection[] collections)
		{
			foreach (var collection in collections ?? new ISystemVarCollection[0])
				Add(collection);
		}

		public IEnumerable<ISystemVarCollection> Collections
		{
			get
			{
				lock (_Lock)
					return _Collections.ToArray();
			}
		}

		public void Add(ISystemVarCollection collection)
		{
			if (collection == null)
				throw new ArgumentNullException(nameof(collection));

			lock (_Lock)
				_Collections.Add(collection);
		}

		public bool Remove(ISystemVarCollection collection)
		{
			lock (_Lock)
				return _Collections.Remove(collection);
		}

		public void Clear()
		{
			lock (_Lock)
				_Collections.Clear();
		}

		public bool Contains(ISystemVarCollection collection)
		{
			lock (_Lock)
				return _Collections.Contains(collection);
		}

		public IEnumerable<SystemVar> DefaultVariables
		{
			get { return Collections.SelectMany(c => c.DefaultVariables).ToArray(); }
		}

		public IList<SystemVar> GetVariables(string name)
		{
			return Collections.SelectMany(c => c.GetVariables(name)).ToList();
		}

		public SystemVar GetAnyVariable(string name)
		{
			return Collections.Select(c => c.GetAnyVariable(name)).FirstOrDefault(v => v != null);
		}

		public SystemVar GetVariable(string name, int paramCount)
		{
			return Collections.Select(c => c.GetVariable(name, paramCount)).FirstOrDefault(v => v != null);
		}

		public IEnumerator<SystemVar> GetEnumerator()
		{
			return Collections.SelectMany(c => c).ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector.UniversalPropertyConnector<T> and
// UniversalPropertyConnector<T, TParent>: connectors whose values are read and written by the given functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	/// <summary>Holds its own value, or reads and writes through the given functions.</summary>
	public class UniversalPropertyConnector<T> : PropertyConnectorBase<T>
	{
		private readonly Func<IPropertyConnector<T>, IEnumerable<T>> _Getter;
		private readonly Action<IPropertyConnector<T>, T> _Setter;
		private List<T> _Values = new List<T>();

		public UniversalPropertyConnector(T value)
			: base(null, null, true)
		{
			_Values.Add(value);
		}

		public UniversalPropertyConnector(Func<IPropertyConnector<T>, IEnumerable<T>> getter, Action<IPropertyConnector<T>, T> setter, bool canCommitChangesImmediately = false)
			: base(null, null, canCommitChangesImmediately)
		{
			_Getter = getter;
			_Setter = setter;
		}

		protected override IEnumerable<T> ReadValues()
		{
			return _Getter != null ? _Getter(this) : _Values;
		}

		protected override void WriteValue(T value)
		{
			if (_Setter != null)
				_Setter(this, value);
			else if (_Getter == null)
				_Values = Enumerable.Repeat(value, Math.Max(1, _Values.Count)).ToList();
		}

		protected override void WriteValues(IList<T> values)
		{
			if (_Setter != null)
			{
				if (values.Count > 0)
					_Setter(this, values[0]);
			}
			else if (_Getter == null)
			{
				_Values = values.ToList();
			}
		}
	}

	/// <summary>Reads and writes its values through the given functions, from the values of the parent connector.</summary>
	public class UniversalPropertyConnector<T, TParent> : PropertyConnectorBase<T>
	{
		public delegate IEnumerable<TValue> GetValuesDelegate<TValue>(IPropertyConnector<TParent> parent);

		public delegate void SetValuesDelegate<TValue>(IPropertyConnector<TParent> parent, TValue value);

		private readonly GetValuesDelegate<T> _Getter;
		private readonly SetValuesDelegate<T> _Setter;
		private readonly IPropertyConnector<TParent> _Parent;

		public UniversalPropertyConnector(GetValuesDelegate<T> getter, SetValuesDelegate<T> setter, IPropertyConnector<TParent> parent, bool canCommitChangesImmediately = false)
			: base(parent?.Name, parent, canCommitChangesImmediately)
		{
			_Getter = getter;
			_Setter = setter;
			_Parent = parent;

			// A change of the parent values changes the values read from them.
			if (parent != null)
				parent.PropertyChanged += (sender, args) => FirePropertyChanged();
		}

		internal UniversalPropertyConnector<T, TParent> Named(string name)
		{
			Name = name;
			return this;
		}

		protected override IEnumerable<T> ReadValues()
		{
			return _Getter?.Invoke(_Parent);
		}

		protected override void WriteValue(T value)
		{
			_Setter?.Invoke(_Parent, value);
		}

		/// <summary>The setter takes one value for all objects: the first one is written.</summary>
		protected override void WriteValues(IList<T> values)
		{
			if (values.Count > 0)
				_Setter?.Invoke(_Parent, values[0]);
		}
	}
}

// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector.SpecializedPropertyConnector<TParent, TValue>:
// splits the values of a parent connector into named parts (e.g. X and Y of a point), one child connector each.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	public class SpecializedPropertyConnector<TParent, TValue> : PropertyConnectorBase<TParent>
	{
		private readonly IPropertyConnector<TParent> _Parent;
		private readonly List<IPropertyConnector<TValue>> _Children;

		/// <param name="getter">Reads the named part from the parent values, one per edited object.</param>
		/// <param name="setter">Writes the named part to the parent values.</param>
		public SpecializedPropertyConnector(IPropertyConnector<TParent> parent, IEnumerable<string> names, Func<IPropertyConnector<TParent>, string, IEnumerable<TValue>> getter, Action<IPropertyConnector<TParent>, string, TValue> setter)
			: base(parent.Name, parent, parent.CanCommitChangesImmediately)
		{
			_Parent = parent;
			_Children = names.Select(name => (IPropertyConnector<TValue>)new UniversalPropertyConnector<TValue, TParent>(
				connector => getter(connector, name),
				(connector, value) => setter(connector, name, value),
				parent).Named(name)).ToList();

			parent.PropertyChanged += (sender, args) => FirePropertyChanged();
		}

		public override int ChildCount => _Children.Count;

		public override IPropertyConnector GetChild(int index)
		{
			return _Children[index];
		}

		protected override IEnumerable<TParent> ReadValues()
		{
			return _Parent.Values;
		}

		protected override void WriteValue(TParent value)
		{
			_Parent.Value = value;
		}

		protected override void WriteValues(IList<TParent> values)
		{
			_Parent.Values = values;
		}

		/// <summary>The parent raised the change already.</summary>
		protected override void OnValuesWritten()
		{
		}
	}
}

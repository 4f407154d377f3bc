// Part of the stand-in for the outside property grid library: the connector of a composite entry; its children are
// the connectors of the members, and its values are those of the first member.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	internal static class CompositePropertyConnector
	{
		public static IPropertyConnector Create(string name, IPropertyConnector parent, IList<IPropertyConnector> children)
		{
			var type = typeof(CompositePropertyConnector<>).MakeGenericType(children[0].ConnectorType);
			return (IPropertyConnector)Activator.CreateInstance(type, name, parent, children);
		}
	}

	internal class CompositePropertyConnector<T> : PropertyConnectorBase<T>
	{
		private readonly IList<IPropertyConnector> _Children;
		private readonly IPropertyConnector<T> _First;

		public CompositePropertyConnector(string name, IPropertyConnector parent, IList<IPropertyConnector> children)
			: base(name, parent, parent?.CanCommitChangesImmediately ?? false)
		{
			_Children = children;
			_First = TypedPropertyConnector<T>.From(children[0]);

			// A change of any member is a change of the entry.
			foreach (var child in children)
				child.PropertyChanged += (sender, args) => FirePropertyChanged();
		}

		public override int ChildCount => _Children.Count;

		public override IPropertyConnector GetChild(int index)
		{
			return _Children[index];
		}

		protected override IEnumerable<T> ReadValues()
		{
			return _First.Values;
		}

		protected override void WriteValue(T value)
		{
			_First.Value = value;
		}

		protected override void WriteValues(IList<T> values)
		{
			_First.Values = values.ToList();
		}

		/// <summary>The member raised the change already.</summary>
		protected override void OnValuesWritten()
		{
		}
	}
}

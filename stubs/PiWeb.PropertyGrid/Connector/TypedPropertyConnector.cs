// Part of the stand-in for the outside property grid library: gives typed access to a connector whose values are of
// type T but that is not an IPropertyConnector<T> itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	internal static class TypedPropertyConnector
	{
		/// <summary>Typed access to <paramref name="source"/> for values of <paramref name="valueType"/>.</summary>
		public static IPropertyConnector From(Type valueType, IPropertyConnector source)
		{
			var from = typeof(TypedPropertyConnector<>).MakeGenericType(valueType).GetMethod("From", new[] { typeof(IPropertyConnector) });
			return (IPropertyConnector)from.Invoke(null, new object[] { source });
		}
	}

	internal class TypedPropertyConnector<T> : PropertyConnectorBase<T>
	{
		private readonly IPropertyConnector _Source;

		private TypedPropertyConnector(IPropertyConnector source)
			: base(source.Name, (source as IChainedConnector)?.Parent, source.CanCommitChangesImmediately)
		{
			_Source = source;
			source.PropertyChanged += (sender, args) => FirePropertyChanged();
		}

		public static IPropertyConnector<T> From(IPropertyConnector source)
		{
			if (source == null)
				return null;

			return source as IPropertyConnector<T> ?? new TypedPropertyConnector<T>(source);
		}

		public override Type ConnectorType => _Source.ConnectorType;

		public override int ChildCount => _Source.ChildCount;

		public override IPropertyConnector GetChild(int index)
		{
			return _Source.ChildCount == 1 && index == 0 ? this : _Source.GetChild(index);
		}

		protected override IEnumerable<T> ReadValues()
		{
			return _Source.Values.Select(value => value == null ? default(T) : (T)value);
		}

		protected override void WriteValue(T value)
		{
			_Source.Value = value;
		}

		protected override void WriteValues(IList<T> values)
		{
			_Source.Values = values.Cast<object>().ToList();
		}

		/// <summary>The source raised the change already.</summary>
		protected override void OnValuesWritten()
		{
		}
	}
}

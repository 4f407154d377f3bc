// Part of the stand-in for the outside property grid library: base of its connectors; keeps the chain of
// connectors, raises the change events and gives typed and untyped access to the values.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	public abstract class PropertyConnectorBase<T> : IPropertyConnector<T>, IChainedConnector
	{
		protected PropertyConnectorBase(string name, IPropertyConnector parent, bool canCommitChangesImmediately = false)
		{
			Name = name;
			Parent = parent;
			CanCommitChangesImmediately = canCommitChangesImmediately;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event PropertyChangingEventHandler PropertyChanging;

		public string Name { get; protected set; }

		/// <summary>The connector of the objects that hold the property; null for the topmost one.</summary>
		public IPropertyConnector Parent { get; }

		public virtual Type ConnectorType => typeof(T);

		public bool CanCommitChangesImmediately { get; }

		public T Value
		{
			get => Values.FirstOrDefault();
			set
			{
				FirePropertyChanging();
				WriteValue(value);
				OnValuesWritten();
			}
		}

		public IEnumerable<T> Values
		{
			get => ReadValues() ?? Enumerable.Empty<T>();
			set
			{
				var list = (value ?? Enumerable.Empty<T>()).ToList();
				FirePropertyChanging();
				WriteValues(list);
				OnValuesWritten();
			}
		}

		object IPropertyConnector.Value
		{
			get => Value;
			set => Value = ConvertValue(value);
		}

		IEnumerable<object> IPropertyConnector.Values
		{
			get => Values.Cast<object>();
			set => Values = (value ?? Enumerable.Empty<object>()).Select(ConvertValue).ToList();
		}

		public virtual int ChildCount => 1;

		public virtual IPropertyConnector GetChild(int index)
		{
			if (index != 0)
				throw new ArgumentOutOfRangeException(nameof(index));

			return this;
		}

		public IPropertyConnector<TChild> GetChild<TChild>(int index)
		{
			return TypedPropertyConnector<TChild>.From(GetChild(index));
		}

		public IEnumerable<object> GetWrappedObjects(int level = -1)
		{
			IPropertyConnector connector = this;
			for (var step = 0; level < 0 || step < level; step++)
			{
				var parent = (connector as IChainedConnector)?.Parent;
				if (parent == null)
					break;

				connector = parent;
			}

			return connector.Values;
		}

		public IPropertyConnector<TCast> Cast<TCast>(string name)
		{
			return new UniversalPropertyConnector<TCast, T>(source => source.Values.OfType<TCast>(), (source, value) => source.Value = (T)(object)value, this).Named(name);
		}

		public void FirePropertyChanging()
		{
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(nameof(Value)));
		}

		public void FirePropertyChanged()
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
		}

		public void NotifyBase()
		{
			(Parent as IChainedConnector)?.OnChildChanged();
		}

		/// <summary>A connector below this one changed its values in place: this one changed too.</summary>
		public virtual void OnChildChanged()
		{
			FirePropertyChanged();
			NotifyBase();
		}

		/// <summary>The values of the edited objects, one per object.</summary>
		protected abstract IEnumerable<T> ReadValues();

		/// <summary>Writes one value to all edited objects.</summary>
		protected abstract void WriteValue(T value);

		/// <summary>Writes the values to the edited objects, one per object in their order.</summary>
		protected abstract void WriteValues(IList<T> values);

		/// <summary>Raises the change of this connector and of the connectors above it.</summary>
		protected virtual void OnValuesWritten()
		{
			FirePropertyChanged();
			NotifyBase();
		}

		private static T ConvertValue(object value)
		{
			if (value == null)
				return default(T);

			if (value is T typed)
				return typed;

			var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (target.IsEnum)
				return (T)Enum.ToObject(target, value);

			return (T)System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}

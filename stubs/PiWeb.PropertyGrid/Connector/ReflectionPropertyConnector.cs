// Part of the stand-in for the outside property grid library: connects to a property, found by reflection, of the
// objects that the parent connector holds; reads and writes it on each of them.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	public class ReflectionPropertyConnector<T> : PropertyConnectorBase<T>
	{
		public ReflectionPropertyConnector(IPropertyConnector parent, PropertyInfo property)
			: base(property.Name, parent, parent.CanCommitChangesImmediately)
		{
			Property = property;
		}

		public PropertyInfo Property { get; }

		protected override IEnumerable<T> ReadValues()
		{
			return Parent.Values.Select(owner => owner == null ? default(T) : (T)Property.GetValue(owner)).ToList();
		}

		protected override void WriteValue(T value)
		{
			var owners = Parent.Values.ToList();
			foreach (var owner in owners)
				SetOn(owner, value);

			WriteBack(owners);
		}

		protected override void WriteValues(IList<T> values)
		{
			var owners = Parent.Values.ToList();
			for (var i = 0; i < owners.Count && i < values.Count; i++)
				SetOn(owners[i], values[i]);

			WriteBack(owners);
		}

		private void SetOn(object owner, T value)
		{
			if (owner != null && Property.CanWrite)
				Property.SetValue(owner, value);
		}

		/// <summary>Owners of a value type were changed as boxed copies: they are written back to the objects that hold them.</summary>
		private void WriteBack(List<object> owners)
		{
			if (Property.DeclaringType != null && Property.DeclaringType.IsValueType)
				Parent.Values = owners;
		}
	}
}

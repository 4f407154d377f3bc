// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector.ObjectWrapperPropertyConnector<T>:
// the topmost connector, whose values are the edited objects themselves.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	public class ObjectWrapperPropertyConnector<T> : PropertyConnectorBase<T>
	{
		private List<T> _Objects;

		public ObjectWrapperPropertyConnector(T wrappedObject)
			: this(new[] { wrappedObject })
		{
		}

		public ObjectWrapperPropertyConnector(IEnumerable<T> wrappedObjects)
			: base(null, null, true)
		{
			_Objects = wrappedObjects.ToList();
		}

		protected override IEnumerable<T> ReadValues()
		{
			return _Objects;
		}

		protected override void WriteValue(T value)
		{
			for (var i = 0; i < _Objects.Count; i++)
				_Objects[i] = value;
		}

		protected override void WriteValues(IList<T> values)
		{
			_Objects = values.ToList();
		}
	}
}

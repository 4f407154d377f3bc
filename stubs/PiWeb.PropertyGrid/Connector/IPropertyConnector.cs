// Stand-in for the outside interfaces Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector.IPropertyConnector and
// IPropertyConnector<T>: the link between an editor and one property of the edited objects (one value per object).
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	public interface IPropertyConnector : INotifyPropertyChanged, INotifyPropertyChanging
	{
		/// <summary>The name of the connected property.</summary>
		string Name { get; }

		/// <summary>The type of the connected value.</summary>
		Type ConnectorType { get; }

		/// <summary>The value of the first edited object; setting it writes it to all of them.</summary>
		object Value { get; set; }

		/// <summary>One value per edited object; setting it writes them in that order.</summary>
		IEnumerable<object> Values { get; set; }

		/// <summary>True when editors may write each change at once.</summary>
		bool CanCommitChangesImmediately { get; }

		/// <summary>The number of parts: more than one for a composite entry, else one (the connector itself).</summary>
		int ChildCount { get; }

		IPropertyConnector GetChild(int index);

		IPropertyConnector<T> GetChild<T>(int index);

		/// <summary>The objects that hold the property: <paramref name="level"/> steps up the chain of connectors, or the topmost edited objects for -1.</summary>
		IEnumerable<object> GetWrappedObjects(int level = -1);

		/// <summary>A connector of the given name whose values are the values of this one, as <typeparamref name="T"/>.</summary>
		IPropertyConnector<T> Cast<T>(string name);

		/// <summary>Announces a change that is made to the values in place.</summary>
		void FirePropertyChanging();

		void FirePropertyChanged();

		/// <summary>Tells the connectors above this one that its values were changed in place.</summary>
		void NotifyBase();
	}

	public interface IPropertyConnector<T> : IPropertyConnector
	{
		new T Value { get; set; }

		new IEnumerable<T> Values { get; set; }
	}
}

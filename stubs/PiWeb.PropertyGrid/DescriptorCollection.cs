// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.DescriptorCollection<T>: the descriptors of an
// edited object, by key.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public class DescriptorCollection<T> : Dictionary<string, T> where T : PropertyDescriptor
	{
		/// <summary>Adds the descriptor under its property name, replacing one of the same key.</summary>
		public void Add(T descriptor)
		{
			this[descriptor.PropertyName] = descriptor;
		}

		/// <summary>Runs the action on the descriptor of the key, if there is one.</summary>
		public void With(string key, Action<T> action)
		{
			if (key != null && TryGetValue(key, out var descriptor))
				action(descriptor);
		}
	}
}

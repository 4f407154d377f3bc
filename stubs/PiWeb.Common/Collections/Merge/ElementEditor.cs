// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge.ElementEditor: an IElementEditor over a
// list; subclasses pass the changes on to the object the list was taken from.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge
{
	public abstract class ElementEditor<T> : IElementEditor<T>
	{
		protected ElementEditor(IList<T> elements)
		{
			Elements = elements ?? new List<T>();
		}

		protected IList<T> Elements { get; }

		public int Count => Elements.Count;

		public virtual T this[int index]
		{
			get => Elements[index];
			set => Elements[index] = value;
		}

		public virtual void Add(T element)
		{
			Elements.Add(element);
		}

		public virtual void RemoveAt(int index)
		{
			Elements.RemoveAt(index);
		}

		public virtual void Move(int oldIndex, int newIndex)
		{
			Elements.Move(oldIndex, newIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return Elements.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.Collections
{
	/// <summary>
	/// Holds a collection that is replaced as a whole; whoever replaces it raises Changed and
	/// names itself, so listeners can ignore their own changes.
	/// </summary>
	public class ChangeableCollectionWrapper<T> : IRaiseChangedExplicitly
	{
		private IEnumerable<T> _Collection;

		public ChangeableCollectionWrapper(IEnumerable<T> collection)
		{
			Collection = collection;
		}

		public event EventHandler<ChangeRaisedEventArgs> Changed;

		/// <summary>
		/// A snapshot of the items; a null collection is held as empty.
		/// </summary>
		public IEnumerable<T> Collection
		{
			get { return _Collection; }
			set { _Collection = value?.ToArray() ?? new T[0]; }
		}

		public void RaiseChanged(object raisedBy)
		{
			Changed?.Invoke(this, new ChangeRaisedEventArgs(raisedBy));
		}
	}
}

using System;
using System.Linq;
using System.Reflection;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Immutable list of event handlers whose targets are held weakly, so a subscriber is not kept
	/// alive by the event source. Add and Remove return a new list; handlers of collected targets
	/// are skipped on Invoke and dropped by the next Add or Remove.
	/// </summary>
	public sealed class WeakEventHandler<T> where T : EventArgs
	{
		public static readonly WeakEventHandler<T> Empty = new WeakEventHandler<T>(new Entry[0]);

		private readonly Entry[] _Entries;

		private WeakEventHandler(Entry[] entries)
		{
			_Entries = entries;
		}

		public WeakEventHandler<T> Add(EventHandler<T> handler)
		{
			if (handler == null)
				return this;

			var added = handler.GetInvocationList().Select(d => new Entry(d.Target, d.Method));
			return new WeakEventHandler<T>(_Entries.Where(e => e.IsAlive).Concat(added).ToArray());
		}

		/// <summary>
		/// Removes the last matching entry of each delegate, as removing from a multicast delegate
		/// does.
		/// </summary>
		public WeakEventHandler<T> Remove(EventHandler<T> handler)
		{
			if (handler == null)
				return this;

			var entries = _Entries.Where(e => e.IsAlive).ToList();
			foreach (var d in handler.GetInvocationList())
			{
				var index = entries.FindLastIndex(e => e.Matches(d.Target, d.Method));
				if (index >= 0)
					entries.RemoveAt(index);
			}

			return new WeakEventHandler<T>(entries.ToArray());
		}

		public void Invoke(object sender, T e)
		{
			foreach (var entry in _Entries)
				entry.Invoke(sender, e);
		}

		private sealed class Entry
		{
			private readonly WeakReference _Target;
			private readonly MethodInfo _Method;

			public Entry(object target, MethodInfo method)
			{
				// Static handlers have no target and stay registered until removed.
				_Target = target != null ? new WeakReference(target) : null;
				_Method = method;
			}

			public bool IsAlive => _Target == null || _Target.IsAlive;

			public bool Matches(object target, MethodInfo method)
			{
				return _Method == method && ReferenceEquals(_Target?.Target, target);
			}

			public void Invoke(object sender, T e)
			{
				object target = null;
				if (_Target != null)
				{
					target = _Target.Target;
					if (target == null)
						return;
				}

				var handler = target == null
					? (EventHandler<T>)Delegate.CreateDelegate(typeof(EventHandler<T>), _Method)
					: (EventHandler<T>)Delegate.CreateDelegate(typeof(EventHandler<T>), target, _Method);
				handler(sender, e);
			}
		}
	}
}

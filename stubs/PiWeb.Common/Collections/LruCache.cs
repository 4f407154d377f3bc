// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.LruCache: a cache that forgets the entries used
// least recently. When it grows beyond its maximum size, it is cut back to its normal size.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class LruCache<TKey, TValue>
	{
		#region members

		private readonly int _Size;
		private readonly int _MaximumSize;
		private readonly object _Lock;
		private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _Entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
		private readonly LinkedList<KeyValuePair<TKey, TValue>> _Usage = new LinkedList<KeyValuePair<TKey, TValue>>();

		#endregion

		#region constructors

		/// <summary>
		/// Creates a cache that keeps <paramref name="size"/> entries and may grow to <paramref name="maximumSize"/>; with
		/// <paramref name="threadSafe"/> it may be used from several threads.
		/// </summary>
		public LruCache(int size, int maximumSize, bool threadSafe = false)
		{
			if (size < 0)
				throw new ArgumentOutOfRangeException(nameof(size));

			_Size = size;
			_MaximumSize = System.Math.Max(size, maximumSize);
			_Lock = threadSafe ? new object() : null;
		}

		#endregion

		#region properties

		public int Count
		{
			get
			{
				using (Lock())
					return _Entries.Count;
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Adds or replaces the entry of <paramref name="key"/>.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			using (Lock())
			{
				if (_Entries.TryGetValue(key, out var node))
					_Usage.Remove(node);

				node = _Usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
				_Entries[key] = node;

				if (_Entries.Count > _MaximumSize)
				{
					while (_Entries.Count > _Size)
					{
						var last = _Usage.Last;
						_Usage.RemoveLast();
						_Entries.Remove(last.Value.Key);
					}
				}
			}
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			using (Lock())
			{
				if (_Entries.TryGetValue(key, out var node))
				{
					_Usage.Remove(node);
					_Usage.AddFirst(node);
					value = node.Value.Value;
					return true;
				}
			}

			value = default(TValue);
			return false;
		}

		public bool Remove(TKey key)
		{
			using (Lock())
			{
				if (!_Entries.TryGetValue(key, out var node))
					return false;

				_Usage.Remove(node);
				return _Entries.Remove(key);
			}
		}

		public void Clear()
		{
			using (Lock())
			{
				_Entries.Clear();
				_Usage.Clear();
			}
		}

		private LockScope Lock()
		{
			return new LockScope(_Lock);
		}

		#endregion

		#region struct LockScope

		private struct LockScope : IDisposable
		{
			private readonly object _Lock;

			public LockScope(object lockObject)
			{
				_Lock = lockObject;
				if (_Lock != null)
					System.Threading.Monitor.Enter(_Lock);
			}

			public void Dispose()
			{
				if (_Lock != null)
					System.Threading.Monitor.Exit(_Lock);
			}
		}

		#endregion
	}
}

// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.ReactiveExtensions: ThrottleWithBuffer collects the
// values of a sequence into a buffer and passes them on together once the sequence has paused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public static class ReactiveExtensions
	{
		/// <summary>
		/// Collects the values into the buffer and, when no value has come for <paramref name="dueTime"/>, yields what the
		/// buffer holds and empties it.
		/// </summary>
		public static IObservable<T[]> ThrottleWithBuffer<T>(this IObservable<T> source, TimeSpan dueTime, ICollection<T> buffer)
		{
			return Observable.Create<T[]>(observer =>
			{
				var gate = new object();
				var collected = source.Do(value =>
				{
					lock (gate)
						buffer.Add(value);
				});

				return collected.Throttle(dueTime).Select(_ =>
				{
					lock (gate)
					{
						var values = new T[buffer.Count];
						buffer.CopyTo(values, 0);
						buffer.Clear();
						return values;
					}
				}).Subscribe(observer);
			});
		}

		/// <summary>
		/// Yields the new value of the property that <paramref name="property"/> names (e.g. <c>() => Name</c>) each time
		/// the source raises PropertyChanged for it (or for all properties). (for the measurement tables)
		/// </summary>
		public static IObservable<T> ObserveProperty<TSource, T>(this TSource source, Expression<Func<T>> property)
			where TSource : INotifyPropertyChanged
		{
			var name = (property.Body as MemberExpression)?.Member.Name ?? throw new ArgumentException("The expression does not name a property.", nameof(property));
			var getter = property.Compile();
			return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => source.PropertyChanged += h, h => source.PropertyChanged -= h)
				.Where(e => string.IsNullOrEmpty(e.EventArgs.PropertyName) || e.EventArgs.PropertyName == name)
				.Select(_ => getter());
		}

		/// <summary>A buffer that keeps each value once, in the order it first came.</summary>
		public class DistinctOrderedBuffer<T> : ICollection<T>
		{
			private readonly List<T> _Items = new List<T>();
			private readonly HashSet<T> _Set = new HashSet<T>();

			public int Count => _Items.Count;

			public bool IsReadOnly => false;

			public void Add(T item)
			{
				if (_Set.Add(item))
					_Items.Add(item);
			}

			public void Clear()
			{
				_Items.Clear();
				_Set.Clear();
			}

			public bool Contains(T item) => _Set.Contains(item);

			public void CopyTo(T[] array, int arrayIndex) => _Items.CopyTo(array, arrayIndex);

			public bool Remove(T item) => _Set.Remove(item) && _Items.Remove(item);

			public IEnumerator<T> GetEnumerator() => _Items.GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}
	}
}

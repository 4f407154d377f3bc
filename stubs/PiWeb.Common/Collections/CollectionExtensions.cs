// Stand-in for helpers of the outside namespace Zenlelio.WELVIREL.PiWeb.Common.Collections for collections, lists and
// dictionaries.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public static class CollectionExtensions
	{
		public static void AddIfNotNull<T>(this ICollection<T> collection, T item)
		{
			if (item != null)
				collection.Add(item);
		}

		/// <summary>
		/// The value of <paramref name="key"/>, or <see langword="default"/> when the key is missing or <see langword="null"/>.
		/// </summary>
		public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			return key != null && dictionary.TryGetValue(key, out var value) ? value : default(TValue);
		}

		/// <summary>
		/// Sets the value of <paramref name="key"/>, replacing one that is there.
		/// </summary>
		public static void AddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			dictionary[key] = value;
		}

		public static void Move<T>(this IList<T> list, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;

			var item = list[oldIndex];
			list.RemoveAt(oldIndex);
			list.Insert(newIndex, item);
		}

		/// <summary>
		/// Makes <paramref name="collection"/> hold exactly <paramref name="items"/>, in their order, changing only what differs.
		/// </summary>
		public static void SyncWithExact<T>(this ObservableCollection<T> collection, IList<T> items)
		{
			SyncWithExact(collection, items, (existing, item) => EqualityComparer<T>.Default.Equals(existing, item), item => item);
		}

		/// <summary>
		/// Makes <paramref name="collection"/> hold one view model per model of <paramref name="models"/>, in their order; a
		/// view model whose <paramref name="modelOf"/> equals a model is kept, the others are created by <paramref name="create"/>.
		/// </summary>
		public static void SyncWithExact<TViewModel, TModel>(this ObservableCollection<TViewModel> collection, IList<TModel> models, Func<TViewModel, TModel> modelOf, Func<TModel, TViewModel> create)
		{
			SyncWithExact(collection, models, (viewModel, model) => EqualityComparer<TModel>.Default.Equals(modelOf(viewModel), model), create);
		}

		/// <summary>
		/// Makes <paramref name="collection"/> hold one view model per model of <paramref name="models"/>, in their order; a
		/// view model that <paramref name="matches"/> a model is kept, the others are created by <paramref name="create"/>.
		/// </summary>
		public static void SyncWithExact<TViewModel, TModel>(this ObservableCollection<TViewModel> collection, IList<TModel> models, Func<TViewModel, TModel, bool> matches, Func<TModel, TViewModel> create)
		{
			for (var i = 0; i < models.Count; i++)
			{
				var model = models[i];
				var found = -1;
				for (var j = i; j < collection.Count; j++)
				{
					if (matches(collection[j], model))
					{
						found = j;
						break;
					}
				}

				if (found < 0)
					collection.Insert(i, create(model));
				else if (found != i)
					collection.Move(found, i);
			}

			while (collection.Count > models.Count)
				collection.RemoveAt(collection.Count - 1);
		}
	}
}

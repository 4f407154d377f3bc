// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge.MergeList: shows several lists as one;
// equal elements (as the merge strategy says) form one entry. Changes go to the lists, after which the entries are built
// anew; an entry keeps its identity as long as its element is there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge
{
	public class MergeList<T> : IMergeList<T>
	{
		#region members

		private readonly IMergeStrategy<T> _Strategy;
		private List<IElementEditor<T>> _Editors = new List<IElementEditor<T>>();
		private List<Entry> _Entries = new List<Entry>();

		#endregion

		#region constructors

		public MergeList(IMergeStrategy<T> strategy)
		{
			_Strategy = strategy ?? new DefaultMergeStrategy<T>();
		}

		#endregion

		#region events

		public event ListChangedEventHandler ListChanged;

		#endregion

		#region properties

		public int Count => _Entries.Count;

		public IMergeListEntry<T> this[int index] => _Entries[index];

		#endregion

		#region methods

		public void Refresh(IEnumerable<IElementEditor<T>> editors)
		{
			_Editors = (editors ?? Enumerable.Empty<IElementEditor<T>>()).Where(e => e != null).ToList();
			Rebuild();
		}

		public IEnumerable<T> GetElements(IMergeListEntry<T> entry)
		{
			return GetEntry(entry).Occurrences.Select(o => o.Editor[o.Index]).ToList();
		}

		public bool EntryExistsInAllLists(IMergeListEntry<T> entry)
		{
			var occurrences = GetEntry(entry).Occurrences;
			return _Editors.All(editor => occurrences.Any(o => o.Editor == editor));
		}

		public void Add(T element)
		{
			foreach (var editor in _Editors)
				editor.Add(element);

			Rebuild();
		}

		public void AddIfNotExists(IMergeListEntry<T> entry)
		{
			var element = entry.Element;
			var known = entry as Entry;
			foreach (var editor in _Editors)
			{
				var holds = known != null && _Entries.Contains(known)
					? known.Occurrences.Any(o => o.Editor == editor)
					: editor.Any(e => _Strategy.Comparer.Equals(e, element));

				if (!holds)
					editor.Add(element);
			}

			Rebuild();
		}

		public void Replace(IMergeListEntry<T> entry, T element)
		{
			foreach (var occurrence in GetEntry(entry).Occurrences)
				occurrence.Editor[occurrence.Index] = element;

			Rebuild();
		}

		public void Remove(IMergeListEntry<T> entry)
		{
			// Per list from the back, so that the positions still to be removed stay valid.
			foreach (var occurrence in GetEntry(entry).Occurrences.OrderByDescending(o => o.Index))
				occurrence.Editor.RemoveAt(occurrence.Index);

			Rebuild();
		}

		public void Move(IMergeListEntry<T> entry, int index)
		{
			var moved = GetEntry(entry);
			var order = _Entries.Where(e => e != moved).ToList();
			order.Insert(System.Math.Max(0, System.Math.Min(index, order.Count)), moved);

			foreach (var occurrence in moved.Occurrences)
			{
				// The new position in a list is the number of its other elements whose entries now come first.
				var target = order
					.TakeWhile(e => e != moved)
					.Sum(e => e.Occurrences.Count(o => o.Editor == occurrence.Editor));

				if (target != occurrence.Index)
					occurrence.Editor.Move(occurrence.Index, target);
			}

			Rebuild();
		}

		public IEnumerator<IMergeListEntry<T>> GetEnumerator()
		{
			return _Entries.Cast<IMergeListEntry<T>>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private Entry GetEntry(IMergeListEntry<T> entry)
		{
			if (entry is Entry known && _Entries.Contains(known))
				return known;

			// An entry of another merge list stands for the entry with an equal element.
			return _Entries.FirstOrDefault(e => _Strategy.Comparer.Equals(e.Element, entry.Element))
			       ?? throw new ArgumentException("The entry is not part of this merge list.", nameof(entry));
		}

		private void Rebuild()
		{
			var previous = _Entries;
			var entries = new List<Entry>();
			foreach (var editor in _Editors)
			{
				var seen = new List<Entry>();
				for (var index = 0; index < editor.Count; index++)
				{
					var element = editor[index];
					var occurrence = _Strategy.AllowDuplicates ? seen.Count(e => _Strategy.Comparer.Equals(e.Element, element)) : 0;

					var entry = entries.FirstOrDefault(e => e.Rank == occurrence && _Strategy.Comparer.Equals(e.Element, element) && (!_Strategy.AllowDuplicates || !seen.Contains(e)));
					if (entry == null)
					{
						entry = previous.FirstOrDefault(e => e.Rank == occurrence && !entries.Contains(e) && _Strategy.Comparer.Equals(e.Element, element)) ?? new Entry();
						entry.Reset(element, occurrence);
						entries.Add(entry);
					}
					else if (!_Strategy.AllowDuplicates && entry.Occurrences.Any(o => o.Editor == editor))
					{
						// Equal elements of one list fold into the entry; the first one stands for the list.
						continue;
					}

					entry.Occurrences.Add(new Occurrence(editor, index));
					seen.Add(entry);
				}
			}

			_Entries = entries;
			ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		#endregion

		#region class Entry

		private sealed class Entry : IMergeListEntry<T>
		{
			public T Element { get; private set; }

			public int Rank { get; private set; }

			public List<Occurrence> Occurrences { get; } = new List<Occurrence>();

			public void Reset(T element, int rank)
			{
				Element = element;
				Rank = rank;
				Occurrences.Clear();
			}
		}

		private struct Occurrence
		{
			public Occurrence(IElementEditor<T> editor, int index)
			{
				Editor = editor;
				Index = index;
			}

			public IElementEditor<T> Editor { get; }

			public int Index { get; }
		}

		#endregion
	}
}

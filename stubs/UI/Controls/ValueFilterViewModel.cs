// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.ValueFilterViewModel<T>: a filter that offers
// the distinct values of a column; the values the user selects pass it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class ValueFilterViewModel<T> : ViewModelBase, IValueFilterViewModel
	{
		#region members

		private readonly Func<T, string> _Converter;
		private bool _MatchAllWhenNothingSelected;

		#endregion

		#region constructors

		/// <param name="converter">Turns a value into the text shown for it; by default ToString.</param>
		public ValueFilterViewModel(Func<T, string> converter = null)
		{
			_Converter = converter ?? (v => v?.ToString() ?? string.Empty);
		}

		#endregion

		#region events

		public event EventHandler Changed;

		#endregion

		#region properties

		/// <summary>The distinct values offered by the filter.</summary>
		public ObservableCollection<Entry> Entries { get; } = new ObservableCollection<Entry>();

		/// <summary>
		/// True when every value passes the filter, false when none does, null when only some do.
		/// </summary>
		public bool? AllVisible
		{
			get
			{
				var selected = Entries.Count(e => e.IsSelected);
				if (selected == Entries.Count || selected == 0 && _MatchAllWhenNothingSelected)
					return true;
				return selected == 0 ? false : (bool?)null;
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Offers the distinct values; those in <paramref name="selectedValues"/> are selected. With
		/// <paramref name="matchAllWhenNothingSelected"/>, an empty selection lets every value pass.
		/// </summary>
		public void Initialize(IEnumerable<T> values, IEnumerable<T> selectedValues, bool matchAllWhenNothingSelected)
		{
			_MatchAllWhenNothingSelected = matchAllWhenNothingSelected;
			var selected = new HashSet<T>(selectedValues ?? Enumerable.Empty<T>());

			foreach (var entry in Entries)
				entry.PropertyChanged -= Entry_PropertyChanged;
			Entries.Clear();

			foreach (var value in (values ?? Enumerable.Empty<T>()).Distinct())
			{
				var entry = new Entry(value, _Converter(value), selected.Contains(value));
				entry.PropertyChanged += Entry_PropertyChanged;
				Entries.Add(entry);
			}

			OnChanged();
		}

		public bool Match(T value)
		{
			var selected = Entries.Where(e => e.IsSelected).ToArray();
			if (selected.Length == 0)
				return _MatchAllWhenNothingSelected;

			return selected.Any(e => EqualityComparer<T>.Default.Equals(e.Value, value));
		}

		bool IValueFilterViewModel.Match(object value)
		{
			return value is T typed ? Match(typed) : value == null && Match(default(T));
		}

		private void Entry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Entry.IsSelected))
				OnChanged();
		}

		protected virtual void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region class Entry

		/// <summary>One value offered by the filter.</summary>
		public class Entry : ViewModelBase
		{
			private bool _IsSelected;

			public Entry(T value, string text, bool isSelected)
			{
				Value = value;
				Text = text;
				_IsSelected = isSelected;
			}

			public T Value { get; }

			public string Text { get; }

			public bool IsSelected
			{
				get => _IsSelected;
				set => Set(ref _IsSelected, value);
			}
		}

		#endregion
	}
}

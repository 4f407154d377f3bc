// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.EnumViewModelBase<T>: an editor that
// offers a list of choices; choosing one (outside of Refresh) writes its model to the property.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public abstract class EnumViewModelBase<T> : PropertyViewModelBase<T>, IEnumViewModel
	{
		private IReadOnlyList<IEnumItemViewModel> _Items = new IEnumItemViewModel[0];
		private IEnumItemViewModel _SelectedItem;
		private int _ColumnCount = 1;
		private bool _IsSelecting;

		protected EnumViewModelBase(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(TypedPropertyConnector<T>.From(model), metadata)
		{
			Model = model;
		}

		/// <summary>The connector of the edited property, untyped.</summary>
		public new IPropertyConnector Model { get; }

		/// <summary>The connector of the edited property, typed.</summary>
		public IPropertyConnector<T> ModelT => base.Model;

		public IReadOnlyList<IEnumItemViewModel> Items
		{
			get => _Items;
			set
			{
				foreach (var item in _Items)
					item.PropertyChanged -= OnItemPropertyChanged;

				var items = value ?? new IEnumItemViewModel[0];
				foreach (var item in items)
					item.PropertyChanged += OnItemPropertyChanged;

				Set(ref _Items, items);

				// An item that is marked as chosen becomes the selection, without writing it.
				var selected = items.FirstOrDefault(item => item.IsSelected);
				if (selected != null)
					SetSelection(selected, false);
			}
		}

		public IEnumItemViewModel SelectedItem
		{
			get => _SelectedItem;
			set => SetSelection(value, !IsRefreshing);
		}

		public int ColumnCount
		{
			get => _ColumnCount;
			set => Set(ref _ColumnCount, value);
		}

		/// <summary>True when a choice is written as soon as it is made.</summary>
		public bool CommitChangesImmediately { get; set; } = true;

		/// <summary>Writes the model of the chosen item to the property.</summary>
		protected virtual void OnSelectedItemChanged(IEnumItemViewModel selectedItem)
		{
			if (selectedItem != null)
				Model.Value = selectedItem.Model;
		}

		/// <summary>An item was marked or unmarked as chosen: a marked item becomes the selection.</summary>
		protected virtual void OnItemIsSelectedChanged(IEnumItemViewModel item)
		{
			if (item.IsSelected)
				SelectedItem = item;
		}

		private void SetSelection(IEnumItemViewModel item, bool notify)
		{
			if (_IsSelecting)
				return;

			_IsSelecting = true;
			try
			{
				if (!Set(ref _SelectedItem, item, nameof(SelectedItem)))
					return;

				foreach (var other in _Items)
					other.IsSelected = ReferenceEquals(other, item);
			}
			finally
			{
				_IsSelecting = false;
			}

			// A list that lost its selection made no choice: the overrides take the chosen item's model.
			if (notify && item != null)
				OnSelectedItemChanged(item);
		}

		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!_IsSelecting && e.PropertyName == nameof(IEnumItemViewModel.IsSelected))
				OnItemIsSelectedChanged((IEnumItemViewModel)sender);
		}
	}
}

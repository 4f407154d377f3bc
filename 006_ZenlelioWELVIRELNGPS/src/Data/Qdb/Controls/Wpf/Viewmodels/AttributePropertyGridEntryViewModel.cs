using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
#if false // stands twice: the fuller copies in IAttributePropertyGridContainerViewModel.cs and IAttributePropertyGridEntryViewModel.cs are built
	public interface IAttributePropertyGridContainerViewModel
	{
		BulkObservableCollection<IAttributePropertyGridEntryViewModel> Items { get; }
	}
	
	public interface IAttributePropertyGridEntryViewModel
	{
		bool IsSelected { get; set; }
		bool IsExpanded { get; set; }

		IAttributePropertyGridContainerViewModel Parent { get; set; }
		AttributePropertyGridEntity Entity { get; }
		
		bool Moved { get; set; }
		bool IsModified { get; }

		string Title { get; set; }

		void ApplyChanges();
		AttributePropertyGridEntry GetEntry();

		bool CanAdd(IAttributePropertyGridEntryViewModel entry);
	}
#endif
	
	/// <summary>
	/// Base for group and attribute entries in the editable layout tree; an entry is modified once
	/// it changes parent or is marked Moved, until ApplyChanges accepts the current state.
	/// </summary>
	public abstract class AttributePropertyGridEntryViewModel<T> : ViewModelBase<T>, IAttributePropertyGridEntryViewModel, IAttributePropertyGridContainerViewModel where T : AttributePropertyGridEntry
	{
		private bool _IsSelected;
		private bool _IsExpanded;
		private IAttributePropertyGridContainerViewModel _Parent;

		protected IAttributePropertyGridContainerViewModel InitialParent;
		protected BulkObservableCollection<IAttributePropertyGridEntryViewModel> ItemCollection = new BulkObservableCollection<IAttributePropertyGridEntryViewModel>();

		public abstract string Title { get; set; }
		public abstract AttributePropertyGridEntity Entity { get; }

		protected AttributePropertyGridEntryViewModel(T model, IAttributePropertyGridContainerViewModel parent)
			: base(model)
		{
			InitialParent = parent;
			_Parent = parent;
		}

		/// <summary>
		/// Detaches the entry from its current parent first, so it is never listed under two
		/// containers.
		/// </summary>
		public void Add(IAttributePropertyGridEntryViewModel entry)
		{
			entry.Parent.Items.Remove(entry);
			entry.Parent = this;

			Items.Add(entry);
		}

		public void Insert(IAttributePropertyGridEntryViewModel entry, int index)
		{
			// Reordering inside the same container: removing first shifts later indices down by
			// one, so a target after the old position is decremented. Example: moving from 1 to 4
			// inserts at 3.
			if (entry.Parent == this)
			{
				var oldIndex = Items.IndexOf(entry);

				Items.RemoveAt(oldIndex);
				if (oldIndex < index)
				{
					index--;
				}

				Items.Insert(index, entry);
				entry.Moved = true;
			}
			else
			{
				// Attribute entries have a null item collection, so a parent without children is
				// skipped instead of throwing.
				entry.Parent.Items?.Remove(entry);
				entry.Parent = this;

				Items.Insert(index, entry);
			}
		}

		public virtual bool IsModified => !ReferenceEquals(Parent, InitialParent) || Moved;
		public bool IsSelected
		{
			get => _IsSelected;
			set => Set(ref _IsSelected, value);
		}

		public bool IsExpanded
		{
			get => _IsExpanded;
			set => Set(ref _IsExpanded, value);
		}

		public BulkObservableCollection<IAttributePropertyGridEntryViewModel> Items => ItemCollection;

		public IAttributePropertyGridContainerViewModel Parent
		{
			get => _Parent;
			set => Set(ref _Parent, value);
		}

		/// <summary>
		/// Accepts the current parent and order as the new baseline, clearing IsModified for this
		/// entry.
		/// </summary>
		public virtual void ApplyChanges()
		{
			InitialParent = Parent;
			Moved = false;
		}

		public AttributePropertyGridEntry GetEntry()
		{
			return Model;
		}

		public bool Moved { get; set; }

		/// <summary>
		/// Entries accept no children unless a subclass allows it.
		/// </summary>
		public virtual bool CanAdd(IAttributePropertyGridEntryViewModel entry)
		{
			return false;
		}
	}
}

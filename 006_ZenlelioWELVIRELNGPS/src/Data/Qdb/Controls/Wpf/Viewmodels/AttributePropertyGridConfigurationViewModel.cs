/*
 * Edits a property grid configuration as a tree of categories, groups and attribute items, and
 * writes that tree back into the model's Categories and Entries lists on save. The constructor and
 * Reset both rebuild the top-level Items from the model. The commands act on the tree through
 * SelectedItems, which SelectionChangedCommand fills from the view's selection events. Drag and
 * drop (the GongSolutions IDropTarget) moves entries between containers and then renumbers the
 * categories. The comparer at the end sorts categories first, by index, and then other entries by
 * title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class AttributePropertyGridConfigurationViewModel : ViewModelBase<AttributePropertyGridConfiguration>, IAttributePropertyGridContainerViewModel, IDropTarget
	{
		/// <summary>
		/// Mirrors the view's selection; each change to it re-syncs the IsSelected flags across the
		/// whole tree through OnSelectedItemsChanged.
		/// </summary>
		public BulkObservableCollection<IAttributePropertyGridEntryViewModel> SelectedItems { get; } = new BulkObservableCollection<IAttributePropertyGridEntryViewModel>();
		/// <summary>
		/// Top-level entries of the tree; the constructor and Reset add categories first, then the
		/// model's other entries.
		/// </summary>
		public BulkObservableCollection<IAttributePropertyGridEntryViewModel> Items { get; } = new BulkObservableCollection<IAttributePropertyGridEntryViewModel>();
		private readonly Configuration _Configuration;
		private readonly Func<AttributePropertyGridConfiguration, Task> _SaveAndApplyCallback;
		private readonly Func<bool> _CanSaveAndApplyCallback;
		/// <summary>
		/// Set when Ungroup removes a group and cleared by Reset and Save; a removed group leaves
		/// no remaining item reporting IsModified, so this flag is what keeps Save and Reset
		/// enabled.
		/// </summary>
		private bool _RemovedContainers;

		public AttributePropertyGridConfigurationViewModel(AttributePropertyGridConfiguration model, Configuration configuration, Func<AttributePropertyGridConfiguration, Task> saveAndApplyCallback, Func<bool> canSaveAndApplyCallback) : base(model)
		{
			// Only the two callbacks are null-checked; configuration is stored as given.
			if (saveAndApplyCallback == null) throw new ArgumentNullException(nameof(saveAndApplyCallback));
			if (canSaveAndApplyCallback == null) throw new ArgumentNullException(nameof(canSaveAndApplyCallback));
			_Configuration = configuration;
			_SaveAndApplyCallback = saveAndApplyCallback;
			_CanSaveAndApplyCallback = canSaveAndApplyCallback;

			// Null model lists count as empty; categories loaded here pass false as the last
			// argument, whereas categories created by ExecuteCreateCategory pass true.
			foreach (var c in model.Categories ?? Enumerable.Empty<AttributePropertyGridCategory>())
			{
				Items.Add(new AttributePropertyGridCategoryViewModel(c, _Configuration, this, false));
			}

			foreach (var e in model.Entries ?? Enumerable.Empty<AttributePropertyGridEntry>())
			{
				Items.Add(CreateEntryViewModel(e, _Configuration, this));
			}

			SelectedItems.CollectionChanged += OnSelectedItemsChanged;
		}

		/// <summary>
		/// Each getter builds a new command object every time the property is read.
		/// </summary>
		public ICommand SelectionChangedCommand => new RelayCommand<NotifyCollectionChangedEventArgs>(ExecuteSelectionChangedCommand);
		public ICommand CreateCategoryCommand => new RelayCommand(ExecuteCreateCategory, CanExecuteCreateCategory);
		public ICommand CreateGroupCommand => new RelayCommand(ExecuteCreateGroup, CanExecuteCreateGroup);
		public ICommand RenameCommand => new RelayCommand<IAttributePropertyGridEntryViewModel>(ExecuteRename, CanExecuteRename);
		public ICommand UnGroupCommand => new RelayCommand<IAttributePropertyGridEntryViewModel>(ExecuteUngroup, CanExecuteUngroup);
		public ICommand SaveCommand => new RelayCommand(ExecuteSave, CanExecuteSave);
		public ICommand ResetCommand => new RelayCommand(ExecuteReset, CanExecuteReset);

		/// <summary>
		/// Only the top-level Items are asked for IsModified.
		/// </summary>
		private bool CanExecuteReset() => Items.Any(i => i.IsModified) || _RemovedContainers;

		private void ExecuteReset()
		{
			// Selection is cleared while the old items are still in Items, so the resulting
			// OnSelectedItemsChanged can reset their IsSelected flags.
			SelectedItems.Clear();
			Items.Clear();
			foreach (var c in Model.Categories ?? Enumerable.Empty<AttributePropertyGridCategory>())
			{
				Items.Add(new AttributePropertyGridCategoryViewModel(c, _Configuration, this, false));
			}

			foreach (var e in Model.Entries ?? Enumerable.Empty<AttributePropertyGridEntry>())
			{
				Items.Add(CreateEntryViewModel(e, _Configuration, this));
			}

			_RemovedContainers = false;
		}

		/// <summary>
		/// Save is enabled only when the save callback allows it and there are modified items or
		/// removed containers.
		/// </summary>
		private bool CanExecuteSave() => _CanSaveAndApplyCallback() && (Items.Any(i => i.IsModified) || _RemovedContainers);

		private async void ExecuteSave()
		{
			// Changes are applied first so that the category models and the entries built by
			// GetEntry carry the edits before they are copied into the model.
			Items.ForEach(i => i.ApplyChanges());
			Model.Categories.Clear();
			Model.Categories.AddRange(Items.OfType<AttributePropertyGridCategoryViewModel>().Select(c => c.Model));
			Model.Entries.Clear();
			// Every top-level item that is not a category becomes a root entry of the model.
			Model.Entries.AddRange(Items.Where(c => c.Entity != AttributePropertyGridEntity.Category).Select(c => c.GetEntry()));
			await _SaveAndApplyCallback(Model);
			// The flag is cleared only after the save callback has completed.
			_RemovedContainers = false;
		}

		public IMessenger Messenger => MessengerInstance;

		private void ExecuteUngroup(IAttributePropertyGridEntryViewModel arg)
		{
			// An explicit argument wins; without one, exactly one item must be selected.
			if (arg == null && SelectedItems.Count != 1)
			{
				return;
			}

			var group = arg ?? SelectedItems[0];

			// The group's children are appended to the group's parent and reparented, then the
			// emptied group is removed from that parent.
			group.Items.ForEach(i =>
			{
				group.Parent.Items.Add(i);
				i.Parent = group.Parent;
			});
			group.Items.Clear();
			group.Parent.Items.Remove(group);
			// Clears IsSelected on the removed group unless it is still in SelectedItems.
			CheckSelection(group);

			_RemovedContainers = true;
		}

		private bool CanExecuteUngroup(IAttributePropertyGridEntryViewModel arg)
		{
			if (arg == null && SelectedItems.Count != 1)
			{
				return false;
			}

			var group = arg ?? SelectedItems[0];

			// Categories and groups both pass; only attributes are refused.
			if (group == null || group.Entity == AttributePropertyGridEntity.Attribute)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Allowed with nothing selected, or when every selected item is an attribute with the same
		/// parent as the first selected item.
		/// </summary>
		private bool CanExecuteCreateGroup() => SelectedItems.Count == 0 || (SelectedItems.Count > 0 && SelectedItems.All(i => ReferenceEquals(i.Parent, SelectedItems[0].Parent) && i.Entity == AttributePropertyGridEntity.Attribute));

		private void ExecuteCreateGroup()
		{
			// No reserved names are passed, so group names may repeat; the defaults come from
			// resources.
			var model = new AttributePropertyGridGroupCreateViewModel(Enumerable.Empty<string>(), ResourceHelper.Get<AttributePropertyGridConfigurationViewModel>("DefaultGroupName"), ResourceHelper.Get<AttributePropertyGridConfigurationViewModel>("DefaultGroupDescription"));
			if (Messenger.RequestView(model) == true)
			{
				var targetIndex = 0;
				// The new group goes into the first selected item's parent, or into the top level
				// when nothing is selected.
				var target = SelectedItems.FirstOrDefault()?.Parent ?? this;
				var group = new AttributePropertyGridGroupViewModel(new AttributePropertyGridGroup(model.Name, model.Description), _Configuration, target, true);
				// Selected items move into the group only when they share one parent, are all
				// attributes, none sits inside a group, and the group accepts them; otherwise an
				// empty group is inserted at index 0.
				if (SelectedItems.GroupBy(i => i.Parent).Count() == 1 && SelectedItems.Count > 0)
				{
					if (SelectedItems.All(c => c.Entity == AttributePropertyGridEntity.Attribute && (c.Parent as IAttributePropertyGridEntryViewModel)?.Entity != AttributePropertyGridEntity.Group) && group.CanAdd(SelectedItems.Cast<AttributePropertyGridItemViewModel>().ToArray()))
					{
						// The group takes the smallest position among the selected items, e.g.
						// items at 3 and 1 give index 1, computed before they are moved out.
						targetIndex = SelectedItems.Min(target.Items.IndexOf);
						SelectedItems.ForEach(i => group.Add(i));
					}
				}

				group.IsExpanded = true;
				target.Items.Insert(targetIndex, group);
			}
		}

		/// <summary>
		/// Same rule as CanExecuteUngroup: categories and groups can be renamed, attributes cannot.
		/// </summary>
		private bool CanExecuteRename(IAttributePropertyGridEntryViewModel arg)
		{
			if (arg == null && SelectedItems.Count != 1)
			{
				return false;
			}

			var group = arg ?? SelectedItems[0];

			if (group == null || group.Entity == AttributePropertyGridEntity.Attribute)
			{
				return false;
			}

			return true;
		}

		private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Every selected entry is marked first; the recursive walk below then unmarks every
			// other node in the tree.
			foreach (var entry in SelectedItems)
			{
				entry.IsSelected = true;
			}
			Items.ForEach(CheckSelection);
		}

		private void CheckSelection(IAttributePropertyGridEntryViewModel entry)
		{
			if (!SelectedItems.Contains(entry))
			{
				entry.IsSelected = false;
			}

			entry.Items?.ForEach(CheckSelection);
		}

		private void ExecuteSelectionChangedCommand(NotifyCollectionChangedEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			// Only Add, Remove and Reset are handled; any other action, such as Replace or Move,
			// throws.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					SelectedItems.AddRange(e.NewItems.OfType<IAttributePropertyGridEntryViewModel>());
					break;
				case NotifyCollectionChangedAction.Remove:
					SelectedItems.RemoveRange(e.OldItems.OfType<IAttributePropertyGridEntryViewModel>());
					break;
				case NotifyCollectionChangedAction.Reset:
					SelectedItems.SuspendNotification();
					SelectedItems.Clear();
					SelectedItems.ResumeNotification(false);
					break;
				default:
					throw new InvalidOperationException($"Unknown action: {e.Action}");
			}
		}

		/// <summary>
		/// Allowed with nothing selected or when every selected item sits at the top level.
		/// </summary>
		private bool CanExecuteCreateCategory() => SelectedItems.Count == 0 || SelectedItems.All(e => e.Parent == this);

		private void ExecuteCreateCategory()
		{
			// Existing category titles are reserved so that the dialog can reject duplicates.
			var model = new AttributePropertyGridCategoryCreateViewModel(Items.OfType<AttributePropertyGridCategoryViewModel>().Select(c => c.Title), ResourceHelper.Get<AttributePropertyGridConfigurationViewModel>("DefaultCategoryName"));
			if (Messenger.RequestView(model) == true)
			{
				// New categories get index 0 and are inserted at the front; selected items move
				// into one only if all are top-level non-categories.
				var category = new AttributePropertyGridCategoryViewModel(new AttributePropertyGridCategory(model.Name, 0), _Configuration, this, true);
				if (SelectedItems.Count > 0 && SelectedItems.All(c => c.Entity != AttributePropertyGridEntity.Category && c.Parent == this))
				{
					SelectedItems.ForEach(i => category.Add(i));
				}

				category.IsExpanded = true;
				Items.Insert(0, category);
			}
		}

		private void ExecuteRename(IAttributePropertyGridEntryViewModel item)
		{
			// Unlike CanExecuteRename, this does not require exactly one selection; it takes the
			// first selected item.
			var action = item ?? SelectedItems.FirstOrDefault();

			if (action == null)
			{
				return;
			}

			if (action.Entity == AttributePropertyGridEntity.Category)
			{
				// One occurrence of the current title is removed from the reserved list, so
				// keeping the same name is accepted.
				var reserved = Items.OfType<AttributePropertyGridCategoryViewModel>().Select(c => c.Title).ToList();
				reserved.Remove(action.Title);
				var model = new AttributePropertyGridCategoryRenameViewModel(reserved, action.Title);
				if (Messenger.RequestView(model) == true)
				{
					((AttributePropertyGridCategoryViewModel)action).Title = model.Name;
				}
			}
			else if (action.Entity == AttributePropertyGridEntity.Group)
			{
				// Groups have no reserved names.
				var model = new AttributePropertyGridGroupRenameViewModel(Enumerable.Empty<string>(), action.Title, ((AttributePropertyGridGroupViewModel)action).Description);
				if (Messenger.RequestView(model) == true)
				{
					((AttributePropertyGridGroupViewModel)action).Title = model.Name;
					((AttributePropertyGridGroupViewModel)action).Description = model.Description;
				}
			}
		}

		/// <summary>
		/// Maps model entry types to view models, and any other type throws NotSupportedException;
		/// a null entry fails at GetType with a NullReferenceException.
		/// </summary>
		public static IAttributePropertyGridEntryViewModel CreateEntryViewModel(AttributePropertyGridEntry entry, Configuration configuration, IAttributePropertyGridContainerViewModel parent)
		{
			if (entry is AttributePropertyGridItem item)
			{
				return new AttributePropertyGridItemViewModel(item, configuration, parent);
			}

			if (entry is AttributePropertyGridGroup group)
			{
				return new AttributePropertyGridGroupViewModel(group, configuration, parent, false);
			}

			throw new NotSupportedException($"Invalid attribute propertygrid entry type: {entry.GetType()}");
		}

		/// <summary>
		/// Renumbers categories 0, 1, 2… in their current order in Items, then refreshes the
		/// default view of Items so that a view ordered by Index picks up the new numbers.
		/// </summary>
		private void RefreshCategoryIndex()
		{
			var index = 0;
			foreach (var cvm in Items.OfType<AttributePropertyGridCategoryViewModel>())
			{
				cvm.Index = index++;
			}

			CollectionViewSource.GetDefaultView(Items)?.Refresh();
		}

		/// <summary>
		/// The top level accepts any entry.
		/// </summary>
		public bool CanAdd(IAttributePropertyGridEntryViewModel entry)
		{
			return true;
		}

		public void Add(IAttributePropertyGridEntryViewModel entry)
		{
			// The entry is detached from its old container before being reparented and appended.
			entry.Parent.Items?.Remove(entry);
			entry.Parent = this;
			Items.Add(entry);
		}

		public void Insert(IAttributePropertyGridEntryViewModel entry, int index)
		{
			// Reordering within this container: removing the entry shifts later positions down, so
			// a target after it is decremented. For example, an entry at 1 dropped at index 4 is
			// reinserted at 3, ahead of the item that was at 4.
			if (entry.Parent == this)
			{
				var entryIndex = Items.IndexOf(entry);
				Items.RemoveAt(entryIndex);
				if (entryIndex < index)
				{
					index--;
				}

				Items.Insert(index, entry);
				// Moved is set only for reorders within the same container.
				entry.Moved = true;
			}
			else
			{
				entry.Parent.Items?.Remove(entry);
				entry.Parent = this;
				Items.Insert(index, entry);
			}
		}

		private bool CanDrop(bool insert, IAttributePropertyGridEntryViewModel item, IAttributePropertyGridEntryViewModel target)
		{
			// Insert means dropping into the target itself; otherwise the entry lands beside the
			// target, so the target's parent must accept it.
			return insert && target.CanAdd(item) || !insert && target.Parent.CanAdd(item);
		}

		public void DragOver(IDropInfo dropInfo)
		{
			if (!(dropInfo.Data is IAttributePropertyGridEntryViewModel source) || !(dropInfo.TargetItem is IAttributePropertyGridEntryViewModel target) || ReferenceEquals(source, target))
			{
				return;
			}

			// Dropping on the centre of an item means putting the entry into it, but attributes
			// cannot contain entries, so for them the drop falls back to beside.
			var insert = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter);
			if (target.Entity == AttributePropertyGridEntity.Attribute)
			{
				insert = false;
			}

			// Leaving Effects unset here refuses the drop.
			if (!CanDrop(insert, source, target))
			{
				return;
			}

			dropInfo.Effects = DragDropEffects.Move;
			// Highlight marks a drop into the target; InsertAdorner marks a position between
			// items.
			dropInfo.DropTargetAdorner = insert ? DropTargetAdorners.Highlight : typeof(InsertAdorner);
		}

		public void Drop(IDropInfo dropInfo)
		{
			// The drag data must be an entry, the source collection a typed entry list, and the
			// visual target a TreeViewItem; otherwise nothing happens.
			if (!(dropInfo.Data is IAttributePropertyGridEntryViewModel data) ||
				!(dropInfo.DragInfo.SourceCollection is IList<IAttributePropertyGridEntryViewModel> sourceCollection) ||
				!(dropInfo.VisualTargetItem is TreeViewItem tvi))
			{
				return;
			}

			if (!(dropInfo.TargetItem is IAttributePropertyGridEntryViewModel item))
			{
				return;
			}

			// Same insert rule as DragOver.
			var insert = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) && item.Entity != AttributePropertyGridEntity.Attribute;

			{
				// The target node is expanded even if neither branch below moves anything.
				tvi.IsExpanded = true;
				if (insert && item.CanAdd(data))
				{
					item.Add(data);
				}
				else
				{
					if (!insert && item.Parent.CanAdd(data))
					{
						// Position of the target within its parent, plus one when the drop is
						// after it.
						var index = item.Parent.Items.IndexOf(item);
						if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
						{
							index++;
						}

						item.Parent.Insert(data, index);
					}
				}
			}

			// Runs on every drop that gets past the checks above, whether or not an entry moved.
			RefreshCategoryIndex();
		}
	}

	public class AttributePropertyGridEntryComparer : IComparer<IAttributePropertyGridEntryViewModel>, IComparer
	{
		/// <summary>
		/// Shared instance, since the comparer holds no state.
		/// </summary>
		public static AttributePropertyGridEntryComparer Default = new AttributePropertyGridEntryComparer();

		public int Compare(object x, object y)
		{
			// Objects that are not entries become null, and nulls sort first.
			return Compare(x as IAttributePropertyGridEntryViewModel, y as IAttributePropertyGridEntryViewModel);
		}

		public int Compare(IAttributePropertyGridEntryViewModel x, IAttributePropertyGridEntryViewModel y)
		{
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			// Categories compare by Index and sort ahead of all other entries; the remaining
			// entries compare by Title using StringLogicalComparer.
			if (x.Entity == AttributePropertyGridEntity.Category && y.Entity == AttributePropertyGridEntity.Category)
			{
				return ((AttributePropertyGridCategoryViewModel)x).Index.CompareTo(((AttributePropertyGridCategoryViewModel)y).Index);
			}

			if (x.Entity == AttributePropertyGridEntity.Category)
			{
				return -1;
			}

			if (y.Entity == AttributePropertyGridEntity.Category)
			{
				return 1;
			}

			return StringLogicalComparer.Default.Compare(x.Title, y.Title);
		}
	}
}

/*
 * Moves group descriptions between a list of available ones and the ordered list of chosen Groups,
 * using commands or drag and drop. Each change to Groups assigns a new collection, so Set sees a
 * change and GroupsChanged is raised. The available list is shown through its default collection
 * view. That view is sorted by IsAttributeGroupDescription and then Description, narrowed by the
 * Filter text, and grouped by IsAttributeGroupDescription. Replacing AvailableGroups reconciles it
 * against Groups and rebuilds that view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class GroupingViewModel : GalaSoft.MvvmLight.ViewModelBase, IDropTarget
	{
		public GroupingViewModel(IList<NamedPropertyGroupDescription> availableGroups = null)
		{
			_AvailableGroups = new ObservableCollection<NamedPropertyGroupDescription>(availableGroups ?? Enumerable.Empty<NamedPropertyGroupDescription>());
			CreateView();
		}

		public event EventHandler<EventArgs> GroupsChanged;

		/// <summary>
		/// A new command is created on each read. It is enabled only while the group is still in
		/// AvailableGroups.
		/// </summary>
		public ICommand CreateGroupCommand => new RelayCommand<NamedPropertyGroupDescription>(CreateGroup, (group) => AvailableGroups.Contains(group));

		public ICommand RemoveGroupCommand => new RelayCommand<NamedPropertyGroupDescription>(RemoveGroup);

		/// <summary>
		/// A change of sort direction leaves Groups as it is and only raises GroupsChanged.
		/// </summary>
		public ICommand SortingDirectionChangedCommand => new RelayCommand(RaiseGroupsChanged);

		public ObservableCollection<NamedPropertyGroupDescription> Groups
		{
			get => _Groups;
			set
			{
				// Set returns false for the same instance, which is why every caller assigns a
				// fresh collection.
				if (Set(ref _Groups, value))
				{
					RaiseGroupsChanged();
				}
			}
		}

		public ObservableCollection<NamedPropertyGroupDescription> AvailableGroups
		{
			get => _AvailableGroups;
			set
			{
				// UpdateGroups runs first, so the new list loses groups that are already chosen.
				// CreateView then sets up the view of the new collection.
				if (Set(ref _AvailableGroups, value))
				{
					UpdateGroups();
					CreateView();
				}
			}
		}

		public string Filter
		{
			get => _Filter;
			set
			{
				if (Set(ref _Filter, value))
				{
					RefreshView();
				}
			}
		}

		private void CreateView()
		{
			var view = CollectionViewSource.GetDefaultView(_AvailableGroups);

			if (view == null) return;

			if (view.CanSort)
			{
				view.SortDescriptions.Add(new SortDescription(nameof(NamedPropertyGroupDescription.IsAttributeGroupDescription), ListSortDirection.Ascending));
				view.SortDescriptions.Add(new SortDescription(nameof(NamedPropertyGroupDescription.Description), ListSortDirection.Ascending));
			}

			if (view.CanFilter)
			{
				// Matches are substrings and ignore case, and an empty filter shows everything.
				// For example, "temp" keeps "Temperature".
				view.Filter = (obj) => obj is NamedPropertyGroupDescription group &&
									(string.IsNullOrEmpty(Filter) ||
									CultureInfo.CurrentUICulture.CompareInfo.IndexOf(group.Description, Filter, CompareOptions.OrdinalIgnoreCase) >= 0);
			}

			if (view.CanGroup)
			{
				view.GroupDescriptions.Clear();
				view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(NamedPropertyGroupDescription.IsAttributeGroupDescription)));
			}
		}

		private void RefreshView()
		{
			var view = CollectionViewSource.GetDefaultView(_AvailableGroups);
			view?.Refresh();
		}

		/// <summary>
		/// The group is looked up by Equals, so the instance held in AvailableGroups is the one
		/// moved, taking the passed group's sort direction. Nothing changes if the group is not
		/// available.
		/// </summary>
		public void CreateGroup(NamedPropertyGroupDescription group)
		{
			var newGroups = new ObservableCollection<NamedPropertyGroupDescription>(Groups);
			var groupToMove = AvailableGroups.FirstOrDefault(g => g.Equals(group));

			if (groupToMove != null)
			{
				groupToMove.IsSortingDescending = group.IsSortingDescending;

				AvailableGroups.Remove(groupToMove);
				newGroups.Add(groupToMove);

				Groups = newGroups;
			}
		}

		public void RemoveGroup(NamedPropertyGroupDescription group)
		{
			if (group is null) return;

			var newGroups = new ObservableCollection<NamedPropertyGroupDescription>(Groups);

			if (newGroups.Contains(group))
			{
				newGroups.Remove(group);
				AvailableGroups.Add(group);
			}

			// A new collection is always assigned, so GroupsChanged is raised even when the group
			// was not in Groups.
			Groups = newGroups;
		}

		/// <summary>
		/// Loops over Groups while editing a copy. A chosen group still in the available list is
		/// taken out of that list, and a chosen group missing from it is dropped from Groups.
		/// </summary>
		protected void UpdateGroups()
		{
			var newGroups = new ObservableCollection<NamedPropertyGroupDescription>(Groups);
			foreach (var g in Groups)
			{
				if (AvailableGroups.Contains(g))
				{
					AvailableGroups.Remove(g);
				}
				else
				{
					newGroups.Remove(g);
				}
			}

			// Only reassigns when something was dropped, which avoids a needless GroupsChanged.
			if (!newGroups.SequenceEqual(Groups))
			{
				Groups = newGroups;
			}
		}

		protected void RaiseGroupsChanged()
		{
			GroupsChanged?.Invoke(this, EventArgs.Empty);
		}

		private ObservableCollection<NamedPropertyGroupDescription> _Groups = new ObservableCollection<NamedPropertyGroupDescription>();
		private ObservableCollection<NamedPropertyGroupDescription> _AvailableGroups;
		private string _Filter;

		/// <summary>
		/// index is the insert position and advances so several items keep their order. For
		/// [A,B,C], moving A to index 2 gives 1 because A sits before the target; Move(0,1) yields
		/// [B,A,C], and index becomes 2.
		/// </summary>
		private void MoveItem(NamedPropertyGroupDescription item, ref int index)
		{
			var oldIndex = Groups.IndexOf(item);

			if (oldIndex < index)
			{
				index--;
			}

			Groups.Move(oldIndex, index++);
		}

		#region IDropTarget

		public void DragOver(IDropInfo dropInfo)
		{
			dropInfo.NotHandled = true;

			// Accepts group descriptions dragged into a target collection, or a data grid column
			// dropped to become a group.
			var groupsToMove = dropInfo.DragInfo?.SourceItems?.OfType<NamedPropertyGroupDescription>()?.Any() ?? false;
			if (groupsToMove && dropInfo.TargetCollection != null)
			{
				dropInfo.Effects = DragDropEffects.Move;
				dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
				dropInfo.NotHandled = false;
			}
			else if (dropInfo.Data is DataGridColumn)
			{
				dropInfo.Effects = DragDropEffects.Move;
				dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
				dropInfo.NotHandled = false;
			}
		}

		public void Drop(IDropInfo dropInfo)
		{
			dropInfo.NotHandled = true;

			var insertPosition = dropInfo.InsertIndex;
			var groupsToMove = dropInfo.DragInfo?.SourceItems?.OfType<NamedPropertyGroupDescription>()?.ToList();
			if ((groupsToMove?.Count ?? 0) > 0 && dropInfo.TargetCollection != null)
			{
				foreach (var group in groupsToMove)
				{
					MoveItem(group, ref insertPosition);
				}

				// The items were reordered in place with Move, so a new collection is assigned to
				// make Set report a change.
				Groups = new ObservableCollection<NamedPropertyGroupDescription>(Groups);
				dropInfo.NotHandled = false;
			}
			else if (dropInfo.Data is DataGridColumn column)
			{
				// The column's header text is compared with Description exactly and with case, so
				// a renamed header finds no group.
				string columnHeader = column.Header?.ToString();
				var columnToMove = AvailableGroups
					.FirstOrDefault(g
					=> string.Equals(g.Description, columnHeader));

				if (columnToMove != null)
				{
					CreateGroup(columnToMove);
				}

				// Reassigned even when no column matched, so GroupsChanged is still raised.
				Groups = new ObservableCollection<NamedPropertyGroupDescription>(Groups);
				dropInfo.NotHandled = false;
			}
		}

		#endregion
	}
}

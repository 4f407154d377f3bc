/*
 * Lets the user pick CAD raw data files from a checklist grouped by the inspection plan path of
 * the entity each file is attached to. Setting CadRawDataEntries rebuilds the item list through
 * UpdateUI, which resolves each entry's target through the lookup service and orders groups by
 * path depth and name, then files by name. The search box swaps the list's items source for a
 * filtered copy, while check states stay on the shared CadDataItem objects, so
 * SelectedCadRawDataEntries reads them from the full list. OK reports success only when at least
 * one file is checked.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Markup;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.Common.Strings;
	using Zenlelio.WELVIREL.PiWeb.UI.Controls;
	using Path = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformation;
	using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

	public partial class InitializeCadElementDialog
	{
		/// <summary>
		/// Row view model; only Checked raises PropertyChanged, so changes to the other properties
		/// after binding do not reach the UI.
		/// </summary>
		private class CadDataItem : INotifyPropertyChanged
		{
			private bool _Checked;

			public string Text { get; set; }
			public string Tooltip { get; set; }

			public bool Checked
			{
				get => _Checked;
				set
				{
					_Checked = value;
					OnPropertyChanged(nameof(Checked));
				}
			}

			public Path Path { get; set; }
			public RawDataInformation RawDataInfo { get; set; }

			public event PropertyChangedEventHandler PropertyChanged;

			private void OnPropertyChanged(string propertyName)
			{
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

		/// <summary>
		/// Source entries as last assigned; _ListBoxEntries holds the sorted items built from them
		/// and stays null until the setter first runs.
		/// </summary>
		private IEnumerable<RawDataInformation> _CadRawDataEntries;
		private List<CadDataItem> _ListBoxEntries;

		/// <summary>
		/// Initializes a new instance of the <see cref="InitializeCadElementDialog"/> class.
		/// </summary>
		public InitializeCadElementDialog(IInspectionPlanLookupService inspectionPlanLookupService)
		{
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));

			this.InitializeComponent();
			this.Title = ResourceHelper.Get<InitializeCadElementDialog>("Title.Text");
			this.OkButton.Content = ResourceHelper.Get<InitializeCadElementDialog>("OkButton.Text");
			this.CancelButton.Content = ResourceHelper.Get<InitializeCadElementDialog>("CancelButton.Text");
			this.NoEntriesText.Text = ResourceHelper.Get<InitializeCadElementDialog>("NoEntriesText.Text");

			// Filtering happens only when the search box raises Search.
			this.SearchTextBox.Search += this.OnSearchTextBox_Search;
		}

		public RawDataInformation[] SelectedCadRawDataEntries
		{
			get
			{
				var result = new List<RawDataInformation>();
				// Reads the full item list, so checked items hidden by an active search are
				// returned as well.
				if (this._ListBoxEntries != null)
					foreach (var item in this._ListBoxEntries)
						if (item.Checked)
							result.Add(item.RawDataInfo);

				// Returns an empty array when no entries were ever set or none are checked.
				return result.ToArray();
			}
		}

		public IEnumerable<RawDataInformation> CadRawDataEntries
		{
			get => this._CadRawDataEntries;
			set
			{
				// Each assignment builds new CadDataItem objects, so earlier check states are
				// lost.
				this._CadRawDataEntries = value;
				this.UpdateUI();
			}
		}

		private void UpdateUI()
		{
			this._ListBoxEntries = new List<CadDataItem>();

			if (this.CadRawDataEntries != null)
			{
				var keys = new MultiDictionary<Path, CadDataItem>();

				foreach (var rawDataInfo in this.CadRawDataEntries)
				{
					// Entries whose target UUID has no entity in the lookup service are dropped
					// and never shown.
					var entity = this._InspectionPlanLookupService.GetEntity(new Guid(rawDataInfo.Target.Uuid));
					if (entity == null)
						continue;

					var item = new CadDataItem
					{
						Text = System.IO.Path.GetFileNameWithoutExtension(rawDataInfo.FileName),
						Tooltip = rawDataInfo.FileName,
						RawDataInfo = rawDataInfo,
						Path = entity.Path
					};

					// Files attached to the same path collect under one key.
					keys.Add(entity.Path, item);
				}

				var listBoxKeys = new List<Path>(keys.Keys);
				// Shallower paths come first, and equal depth is broken by a logical name
				// comparison, so a path named Part2 sorts before Part10.
				listBoxKeys.Sort((p1, p2) =>
				{
					var result = DataService.Rest.PathDepthComparer.Comparison(p1, p2);

					if (result == 0)
						result = StringLogicalComparer.Default.Compare(p1.Name, p2.Name);

					return result;
				});

				foreach (var listBoxKey in listBoxKeys)
				{
					var containerItems = new List<CadDataItem>(keys[listBoxKey]);
					// Files within one path are ordered the same logical way, and groups are
					// appended in path order so the flat list matches the grouping.
					containerItems.Sort((i1, i2) => StringLogicalComparer.Default.Compare(i1.Text, i2.Text));

					this._ListBoxEntries.AddRange(containerItems);
				}
			}

			this.ListBox.ItemsSource = this._ListBoxEntries;
			// This reflects the full list only; a search with no matches doesn't show this text.
			this.NoEntriesText.Visibility = this._ListBoxEntries.IsEmpty() ? Visibility.Visible : Visibility.Collapsed;

			// Each call assigns a new list, so its default view is new and gets exactly one group
			// description.
			CollectionViewSource.GetDefaultView(this.ListBox.ItemsSource).GroupDescriptions.Add(new PropertyGroupDescription(nameof(CadDataItem.Path)));
		}

		private void OnSearchTextBox_Search(object sender, RoutedEventArgs e)
		{
			if (this._ListBoxEntries == null)
				return;

			var matches = new List<CadDataItem>();

			// An empty search restores the full list.
			if (this.SearchTextBox.Text != "")
			{
				foreach (var entry in this._ListBoxEntries)
					if (this.SearchTextBox.SearchStringMatches(entry.Text))
						matches.Add(entry);


				// Each search builds a new list, so the grouping has to be added to its fresh
				// view.
				this.ListBox.ItemsSource = matches;

				CollectionViewSource.GetDefaultView(this.ListBox.ItemsSource).GroupDescriptions.Add(new PropertyGroupDescription(nameof(CadDataItem.Path)));
			}
			else
			{
				this.ListBox.ItemsSource = this._ListBoxEntries;

				var groupedView = CollectionViewSource.GetDefaultView(this.ListBox.ItemsSource);
				// The full list's default view keeps the grouping added in UpdateUI or an earlier
				// reset, so clearing first keeps it from being grouped twice.
				groupedView.GroupDescriptions.Clear();
				groupedView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(CadDataItem.Path)));
			}
		}

		/// <summary>Handles the space bar to toggle the checked state of all selected items.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="T:System.Windows.Input.KeyEventArgs" /> that contains the event data.</param>
		private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Space)
				return;

			var selectedItems = (sender as ListBox).SelectedItems;
			if (selectedItems != null)
			{
				var items = selectedItems.Cast<CadDataItem>();

				// if one of the selected items is unchecked, check all, else uncheck all
				var checkAll = true;
				// Example: if three items are selected and one is unchecked, that one becomes
				// checked and the others stay checked; only when all three were already checked
				// are all unchecked.
				foreach (var item in items)
					if (!item.Checked)
					{
						item.Checked = true;
						checkAll = false;
					}

				if (checkAll)
					foreach (var item in items)
						item.Checked = false;
			}

			// The key is marked handled even when nothing is selected, so the list box's own space
			// handling never runs.
			e.Handled = true;
		}

		/// <summary>Invoked when an unhandled <see cref="E:System.Windows.UIElement.Checked" /> attached event reaches a control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// Copies the checked state to every selected item, so one click can check a whole
			// multiple selection.
			if (this.ListBox.SelectedItems != null)
				foreach (var item in this.ListBox.SelectedItems.Cast<CadDataItem>())
					item.Checked = true;
		}

		/// <summary>Invoked when an unhandled <see cref="E:System.Windows.UIElement.Unchecked" /> attached event reaches a control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			// Clears every selected item in the same way, so one click can uncheck a whole
			// multiple selection.
			if (this.ListBox.SelectedItems != null)
				foreach (var item in this.ListBox.SelectedItems.Cast<CadDataItem>())
					item.Checked = false;
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// With nothing checked, OK returns false, the same result as Cancel.
			this.DialogResult = this.SelectedCadRawDataEntries.Any();
			this.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}
	}
}

/*
 * Lets the user edit the ams layers of the selected page: create, delete, rename, cut, copy and
 * paste them, then write the result back on OK. Initialize must run after construction and before
 * the dialog is used, because every handler relies on the two services it stores. Each list item's
 * Tag holds its AmsLayer and its icon is keyed by the layer ID string, and edits replace the Tag
 * with new AmsLayer instances rather than changing them. Button state follows the selection
 * through a timer, so bursts of selection events end in one UpdateButtons call. New and pasted
 * layers take a palette color that no other layer uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using System.IO;
using Color = System.Windows.Media.Color;


#pragma warning disable CA1031, CA1812, CA1303, SA1201

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
	/// <summary>
	/// Represents a dialog with which ams have be be configured
	/// </summary>
	public partial class AmsLayerCollectionDialog : Form
	{
		/// <summary>
		/// A constant storing the string to unambiguously identify data inside a clipboard.
		/// </summary>
		private const string CopyPasteID = "AmsDescriptionCopyPaste";

		/// <summary>
		/// Used only for debug logging of clipboard COM failures in copy and paste.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger("AmsLayerCollectionDialog");

		/// <summary>
		/// The colors available for the layers.
		/// </summary>
		private static readonly Color[] Colors =
		{
			Color.FromRgb(103, 135, 176),
			Color.FromRgb(243, 209, 75),
			Color.FromRgb(205, 102, 7),
			Color.FromRgb(246, 160, 61),
			Color.FromRgb(74, 123, 111),
			Color.FromRgb(163, 197, 134),
			Color.FromRgb(155, 66, 62),
			Color.FromRgb(214, 155, 152),
		};

		/// <summary>
		/// The index of the item whose label is currently being edited, or -1.
		/// </summary>
		private int _CurrentlyEditingItem = -1;

		/// <summary>
		/// A ToolTip to describe the Controls on the WorkForm
		/// </summary>
		private ToolTip _ToolTip;

		/// <summary>
		/// Set by Initialize; supplies the selected page, the selected layer and the current AmsID.
		/// </summary>
		private IPageSelectionService _PageSelectionService;

		/// <summary>
		/// Set by Initialize; reads and writes the layers stored for a page.
		/// </summary>
		private ISearchCriteriaManager _SearchCriteriaManager;

		public AmsLayerCollectionDialog()
		{
			this.InitializeComponent();
			Globals.Globals.ApplyDefaultControlFont(this);

			// Shortcuts are assigned here, after InitializeComponent, so the context menu items
			// react to these keys while the list has focus.
			this._CutToolStripMenuItem.ShortcutKeys = Keys.X | Keys.Control;
			this._CopyToolStripMenuItem.ShortcutKeys = Keys.C | Keys.Control;
			this._PasteToolStripMenuItem.ShortcutKeys = Keys.V | Keys.Control;
			this._DeleteToolStripMenuItem.ShortcutKeys = Keys.Delete;

			this._ListView.EnableExtendedStyles();
		}

		/// <summary>
		/// Occurs if the ams layers have been changed.
		/// </summary>
		public event EventHandler? Changed;

		/// <summary>
		/// Initializes the dialog.
		/// </summary>
		/// <param name="searchCriteriaManager">The manager which should be used for creating search criteria.</param>
		/// <param name="pageSelectionService">The service providing information about the current page.</param>
		public void Initialize(ISearchCriteriaManager searchCriteriaManager, IPageSelectionService pageSelectionService)
		{
			this._SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			this._PageSelectionService = pageSelectionService ?? throw new ArgumentNullException(nameof(pageSelectionService));

			// Layers are copied into a fresh collection, so the list edits nothing the manager
			// holds until the dialog is committed.
			var amsLayers = new AmsLayerCollection();
			foreach (var amsLayer in this._SearchCriteriaManager.GetAvailableAmsLayers(pageSelectionService.SelectedPage))
			{
				amsLayers.Add(amsLayer);
			}

			this.UpdateListView(amsLayers);
		}

		/// <summary>
		/// Updates the list view.
		/// </summary>
		/// <param name="items">The items.</param>
		private void UpdateListView(AmsLayerCollection items)
		{
			// Detached so that clearing and refilling the list does not start the selection timer
			// once per item; it is started once at the end instead.
			this.DisableListViewEvents();

			this._ListView.Clear();
			this._ListViewImageList.Images.Clear();

			if (items != null)
			{
				// The layer whose ID matches the selector's AmsID starts selected; with no
				// selector, AmsID.Empty is used for the comparison.
				var amsID = this._PageSelectionService.CreateSearchCriteriaSelector()?.AmsID ?? AmsID.Empty;
				foreach (var amsLayer in items.OrderBy(i => i.SortIndex))
				{
					this._ListViewImageList.Images.Add(amsLayer.ID.ToString(), amsLayer.CreateImage());
					var item = new ListViewItem(amsLayer.Name, amsLayer.ID.ToString());
					item.SubItems.Add(amsLayer.Name);
					item.Tag = amsLayer;
					item.Selected = amsLayer.ID == amsID;
					this._ListView.Items.Add(item);
				}
			}

			// With nothing preselected the first item is chosen, but only when there are at least
			// two items; a single item stays unselected.
			if (this._ListView.SelectedItems.Count == 0 && this._ListView.Items.Count > 1)
			{
				this._ListView.Items[0].Selected = true;
			}

			this.EnableListViewEvents();
			// Called directly with null arguments to start the timer, so the buttons reflect the
			// refilled list.
			this.ListView_ItemSelectionChanged(this, null);
		}

		/// <summary>
		/// Creates a new ams.
		/// </summary>
		private void CreateButton_Click(object? sender, EventArgs e)
		{
			// Palette colors come first, followed by the colors in use, so a palette color in use
			// forms a group of two. The first group of one is the first free palette color: if the
			// layers use palette entries 0 and 2, entry 0 counts two and entry 1 counts one, so
			// entry 1 is chosen.
			var firstUnusedColor = Colors
									.Concat(this._ListView.Items.OfType<ListViewItem>().Select(i => ((AmsLayer)i.Tag!).Color))
									.GroupBy(c => c)
									.First(g => g.Count() == 1)
									.Key;

			// create unique name
			var index = 1;
			// Counts up until the formatted name is not an item text: if the names for 1 and 2
			// exist, index ends at 3.
			while (this._ListView.Items.OfType<ListViewItem>().Select(l => l.Text).Contains(ResourceHelper.Format<QdbResources>("UniqueName", index)))
			{
				index++;
			}

			var item = new AmsLayer(ResourceHelper.Format<QdbResources>("UniqueName", index), firstUnusedColor, 0);
			this._ListViewImageList.Images.Add(item.ID.ToString(), item.CreateImage());
			var listViewItem = new ListViewItem(item.Name, item.ID.ToString());
			listViewItem.Tag = item;

			// The new item goes right after the last selected item, otherwise at the end of the
			// list.
			if (this._ListView.SelectedItems.Count > 0)
			{
				this._ListView.Items.Insert(this._ListView.SelectedItems.OfType<ListViewItem>().Last().Index + 1, listViewItem);
			}
			else
			{
				this._ListView.Items.Add(listViewItem);
			}

			this._ListView.SelectedItems.Clear();
			listViewItem.Selected = true;

			this.UpdateButtons();
			// Starts in-place editing so the user can rename the new layer at once.
			this._ListView.SelectedItems[0].BeginEdit();
		}

		/// <summary>
		/// Deletes the selected layers.
		/// </summary>
		private void DeleteButton_Click(object? sender, EventArgs e)
		{
			// ToArray takes a snapshot first, because removing an item also removes it from
			// SelectedItems while the loop runs.
			foreach (var listViewItem in this._ListView.SelectedItems.OfType<ListViewItem>().ToArray())
			{
				this._ListView.Items.Remove(listViewItem);
			}

			this.UpdateButtons();
		}

		/// <summary>
		/// Commits the changes and closes the form.
		/// </summary>
		private void CommitButton_Click(object? sender, EventArgs e)
		{
			// Without a selected page nothing is saved and the dialog stays open.
			var page = this._PageSelectionService.SelectedPage;
			if (page == null)
			{
				return;
			}

			var amsLayers = new AmsLayerCollection();
			foreach (ListViewItem listViewItem in this._ListView.Items)
			{
				var amsLayer = listViewItem.Tag as AmsLayer;
				var sortIndex = listViewItem.Index;
				// Each layer is rebuilt with its list position as sort index, so the order the
				// user arranged becomes the stored order.
				amsLayers.Add(new AmsLayer(amsLayer, sortIndex));
			}

			this._SearchCriteriaManager.SetAvailableAmsLayers(page, amsLayers.ToArray());
			// Reads the layers back from the manager to find out whether the selected layer is
			// still among them.
			if (this._PageSelectionService.SelectedLayer != null && this._SearchCriteriaManager.GetAvailableAmsLayers(this._PageSelectionService.SelectedPage).All(d => d.ID != this._PageSelectionService.SelectedLayer.ID))
			{
				// Currently selected layer has been deleted.
				this._PageSelectionService.SelectedLayer = null;
			}

			// Invalidates the page so it reflects the new layers before listeners of Changed run.
			this._PageSelectionService.SelectedPage.Invalidate();
			this.Changed?.Invoke(this, EventArgs.Empty);
			this.Close();
		}

		private void ListViewSelectionTimer_Tick(object? sender, EventArgs e)
		{
			// One-shot: stopping on the first tick turns any number of selection events into a
			// single button update.
			this._ListViewSelectionTimer.Stop();
			this.UpdateButtons();
		}

		private void ListView_ItemSelectionChanged(object? sender, ListViewItemSelectionChangedEventArgs? e)
		{
			this._ListViewSelectionTimer.Start();
		}

		private void ListView_BeforeLabelEdit(object? sender, LabelEditEventArgs e)
		{
			// Recorded so ProcessCmdKey can leave Delete and Ctrl+C/V/X to the label editor during
			// editing.
			this._CurrentlyEditingItem = e.Item;
		}

		private void ListView_AfterLabelEdit(object? sender, LabelEditEventArgs e)
		{
			this._CurrentlyEditingItem = -1;
			// A null label means the edit ended without a new text, so the layer stays unchanged;
			// otherwise the Tag gets a renamed copy.
			if (this._ListView.Items[e.Item].Tag is AmsLayer item && e.Label != null)
			{
				this._ListView.Items[e.Item].Tag = new AmsLayer(item, e.Label);
			}
		}

		private void UpdateButtons()
		{
			// Rename is offered only for exactly one selected item, since
			// RenameToolStripMenuItem_Click edits SelectedItems[0].
			this._DeleteButton.Enabled = this._ListView.SelectedItems.Count > 0;
			this._RenameToolStripMenuItem.Visible = this._ListView.SelectedItems.Count == 1;
			this._CreateButton.Enabled = this._ListView.Items.Count < Colors.Length;
		}

		/// <summary>
		/// Copies the selected AmsDescriptions to clipboard.
		/// </summary>
		private bool CopyData()
		{
			// The layers are written under an "Items" node, one "Item" node each, and the stream
			// bytes are stored under CopyPasteID; paste reads back the same layout.
			var amsDescriptions = this._ListView.SelectedItems.OfType<ListViewItem>().Select(i => i.Tag as AmsLayer).ToArray();
			var dataStream = new MemoryStream();

			using (var serializer = Serializer.CreateXmlStreamSerializer(dataStream))
			{
				serializer.PushNode("Items");

				foreach (var amsDescription in amsDescriptions)
				{
					serializer.PushNode("Item");
					amsDescription.Serialize(serializer);
					serializer.PopNode();
				}

				serializer.PopNode();
			}

			try
			{
				ClipboardSecure.SetData(CopyPasteID, dataStream.ToArray());
			}
			catch (System.Runtime.InteropServices.COMException exception)
			{
				log.Debug("a com exception occured in CopyData()", exception);
				MessageBox.Show(
						ResourceHelper.Get<QdbResources>("ClipboardErrorText"),
						ResourceHelper.Get<QdbResources>("ClipboardErrorCaption"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Hand);
				// Returning false lets cut skip the delete when the clipboard could not be
				// written.
				return false;
			}

			return true;
		}

		private void CutToolStripMenuItem_Click(object? sender, EventArgs e)
		{
			if (this.CopyData())
			{
				this.DeleteButton_Click(this, EventArgs.Empty);
			}
		}

		private void CopyToolStripMenuItem_Click(object? sender, EventArgs e)
		{
			this.CopyData();
		}

		private void PasteToolStripMenuItem_Click(object? sender, EventArgs e)
		{
			// The insert position is taken before the selection is cleared below; with no
			// selection pasted items are appended.
			var insertIndex = this._ListView.SelectedItems.Count > 0
									  ? this._ListView.SelectedItems.OfType<ListViewItem>().Last().Index + 1
									  : (int?)null;
			try
			{
				var data = (byte[])ClipboardSecure.GetData(CopyPasteID);

				// Clear selection.
				this._ListView.SelectedItems.Clear();

				if (data == null || data.Length == 0)
				{
					return;
				}

				var amsLayers = this._ListView.Items.OfType<ListViewItem>().Select(i => i.Tag as AmsLayer).ToArray();
				var amsIDsAlreadyPresent = new HashSet<AmsID>(amsLayers.Select(i => i.ID));
				// Groups of one are palette colors no current layer uses.
				var availableColors = Colors
									  .Concat(amsLayers.Select(i => i.Color))
									  .GroupBy(c => c)
									  .Where(g => g.Count() == 1)                // do not use colors which are still in use
									  .Select(g => g.Key)
									  .ToList();

				// Built once from the layers present before the paste, so pasted names are
				// compared only with those and not with each other.
				var namesAlreadyPresent = amsLayers.GroupBy(i => i.Name).ToArray();

				var dataStream = new MemoryStream(data);
				foreach (var property in Deserializer.CreateXmlStreamDeserializer(dataStream).ReadNodes())
				{
					var config = AmsLayer.Deserialize(property);
					// A pasted layer whose ID is already in the list, or already pasted in this
					// run, is recreated from name, color and sort index, so every ID in the list
					// stays distinct.
					if (amsIDsAlreadyPresent.Contains(config.ID))
					{
						// A new copy? Generate new ID
						config = new AmsLayer(config.Name, config.Color, config.SortIndex);
					}

					amsIDsAlreadyPresent.Add(config.ID);

					// The check comes after the ID handling, so the layer that found no free color
					// is not added to the list.
					if (availableColors.Count == 0)
					{
						// stop if no color left to avoid two layers with the the same color
						break;
					}

					if (!availableColors.Contains(config.Color))
					{
						// color was already in use -> use another free color
						config = new AmsLayer(config, availableColors[0]);
					}

					// Removing the color reserves it, so each later pasted layer gets a different
					// one.
					availableColors.Remove(config.Color);

					if (namesAlreadyPresent.FirstOrDefault(i => i.Key == config.Name) != null)
					{
						// Name was already in used -> append postfix
						config = new AmsLayer(config, config.Name + ResourceHelper.Get<QdbResources>("IsCopyHint"));
					}

					this._ListViewImageList.Images.Add(config.ID.ToString(), config.CreateImage());
					var listViewItem = new ListViewItem(config.Name, config.ID.ToString())
									   {
											   Tag = config,
									   };

					// Incrementing the index keeps pasted layers in their clipboard order after
					// the insertion point.
					if (insertIndex != null)
					{
						this._ListView.Items.Insert(insertIndex.Value, listViewItem);
						insertIndex++;
					}
					else
					{
						this._ListView.Items.Add(listViewItem);
					}

					// Pasted items end up as the only selection, since the selection was cleared
					// before.
					listViewItem.Selected = true;
				}

				this.UpdateButtons();
			}
			catch (System.Runtime.InteropServices.COMException exception)
			{
				log.Debug("a com exception occured in PasteToolStripMenuItem_Click()", exception);
				MessageBox.Show(
						ResourceHelper.Get(typeof(AmsLayerCollectionDialog), "ClipboardError"),
						ResourceHelper.Get(typeof(AmsLayerCollectionDialog), "Error"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Hand);
			}
		}

		private void DeleteToolStripMenuItem_Click(object? sender, EventArgs e)
		{
			this.DeleteButton_Click(this, EventArgs.Empty);
		}

		private void RenameToolStripMenuItem_Click(object? sender, EventArgs e)
		{
			this._ListView.SelectedItems[0].BeginEdit();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			//// Only if Key is pressed
			if (msg.Msg != 0x100)
			{
				return base.ProcessCmdKey(ref msg, keyData);
			}

			var modifiers = keyData & Keys.Modifiers;
			var key = keyData & Keys.KeyCode;
			if (this._CurrentlyEditingItem >= 0)
			{
				// currently in inplace editing mode? leave delete and clipboard keys to the editor
				if (keyData == Keys.Delete || modifiers == Keys.Control && (key == Keys.C ||
																			key == Keys.V ||
																			key == Keys.X))
				{
					// Returning false keeps the menu shortcuts from acting, so the label edit box
					// receives these keys itself.
					return false;
				}
			}
			else
			{
				if (keyData == Keys.Delete)
				{
					this.DeleteButton_Click(this, EventArgs.Empty);
				}
				else if (modifiers == Keys.Control && key == Keys.A)
				{
					// Selection events are detached so selecting every item does not restart the
					// timer per item; UpdateButtons is called directly afterwards.
					this.DisableListViewEvents();

					var focusItem = this._ListView.FocusedItem;
					this._ListView.SelectedItems.Clear();
					foreach (var item in this._ListView.Items)
					{
						((ListViewItem)item).Selected = true;
					}

					// When focus is missing or on the first item, it moves to the second item if
					// one exists.
					if (focusItem == null || focusItem.Index == 0)
					{
						if (this._ListView.Items.Count > 1)
						{
							focusItem = this._ListView.Items[1];
						}
					}

					if (focusItem != null)
					{
						focusItem.Focused = true;
					}

					this.EnableListViewEvents();
					this.UpdateButtons();
					// Returning true consumes Ctrl+A so it is not passed on.
					return true;
				}
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void EnableListViewEvents()
		{
			if (this._ListView == null)
			{
				return;
			}

			// Detaching first means the handler is attached only once however often this runs;
			// removing a handler that is not attached does nothing.
			this.DisableListViewEvents();

			this._ListView.ItemSelectionChanged += this.ListView_ItemSelectionChanged;
		}

		private void DisableListViewEvents()
		{
			// Guards calls made while _ListView is still null, before InitializeComponent has
			// created it.
			if (this._ListView == null)
			{
				return;
			}

			this._ListView.ItemSelectionChanged -= this.ListView_ItemSelectionChanged;
		}
	}
}

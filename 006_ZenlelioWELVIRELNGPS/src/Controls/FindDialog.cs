/*
 * A search dialog over the controller's report. The user picks an aspect, types a phrase that is
 * turned into a regex, and sets case, whole-word and page-scope options. Every option change goes
 * through SearchOptionChanged into Reset, which clears results and highlights and sets
 * SearchOptionsChanged. RefreshFindHelper rebuilds the FindHelper search only while that flag is
 * set. Find Next steps through matches and wraps around, while Find All collects every match
 * behind a status dialog and lists them grouped by page. Selecting a listed match moves FindHelper
 * to it and raises ItemFound.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using log4net;
using Zenlelio.WELVIREL.Controls;
using TabControl = System.Windows.Forms.TabControl;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	/// <summary>
	/// Subscribes to the controller's ReportChanged in the constructor and unsubscribes in Dispose,
	/// so that a report change can reset an open, modeless dialog.
	/// </summary>
	public class FindDialog : Form
	{
		#region fields

		/// <summary>
		/// Written to only when the search phrase cannot be compiled into a regex.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(nameof(FindDialog));

		private readonly IController _Controller;
		private FindHelper _FindHelper;
		/// <summary>
		/// Backing field for SearchInDisplayText, whose setter also swaps entries in the aspect
		/// combo box.
		/// </summary>
		private bool _SearchInDisplayText;
		/// <summary>
		/// Makes the first-load sizing and options collapse in OnLoad run only once for this
		/// instance.
		/// </summary>
		private bool _DialogOpened;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		protected TabPage _FindTabPage;
		private CheckBox _CaseSensitiveCheckBox;

		private Button _FindNextButton;
		private Button _CloseButton;
		private CheckBox _WholeWordOnlyCheckBox;
		private Button _FindAllButton;
		private PictureBox _FindPictureBox;
		private ImageList _AspectsImageList;
		protected ToolTip _Tooltip;
		protected RadioButton _AllPagesRadioButton;
		protected RadioButton _CurrentPageRadioButton;
		protected ImageComboBox _AspectsComboBox;

		/// <summary>
		/// Produces the localized caption for each FindAspect entry added to the combo box.
		/// </summary>
		protected LocalizableEnumConverter FindAspectConverter { get; } = new LocalizableEnumConverter(typeof(FindAspect));

		protected TabControl _TabControl;
		protected ListView _ResultListView;
		protected ColumnHeader _TypeColumnHeader;
		protected ColumnHeader _ObjectColumnHeader;
		protected TextBox _SearchPhraseTextBox;
		private Panel _OptionsPanel;
		private Button _OptionsButton;
		protected Panel _TopPanel;
		protected Panel _MainPanel;
		private ProgressBar _ProgressBar;

		/// <summary>
		/// Starts true so the first Find initializes FindHelper. Option changes, Reset and Find All
		/// set it, and only RefreshFindHelper clears it after re-initializing the search.
		/// </summary>
		protected bool SearchOptionsChanged { get; private set; } = true;

		#endregion

		#region constructor

		public FindDialog(IController controller)
		{
			_Controller = controller ?? throw new ArgumentNullException(nameof(controller));
			_Controller.ReportChanged += Controller_ReportChanged;

			InitializeComponent();
			// Must follow InitializeComponent, because it fills the combo box and list view
			// created there.
			InitializeDialog();

			Globals.Globals.ApplyDefaultControlFont(this);
		}

		#endregion

		#region events

		public delegate void ItemFoundEventHandler(MatchingItem item);

		public event ItemFoundEventHandler ItemFound;

		#endregion

		#region properties
		/// <summary>
		/// Created lazily on first use, and virtual so a derived dialog can return its own helper.
		/// </summary>
		protected virtual FindHelper FindHelper => _FindHelper ?? (_FindHelper = new FindHelper());

		/// <summary>
		/// Falls back to TextField while the combo box has no selection.
		/// </summary>
		protected FindAspect SearchAspect => _AspectsComboBox.SelectedValue != null ? (FindAspect)_AspectsComboBox.SelectedValue : FindAspect.TextField;

		public bool SearchInDisplayText
		{
			get => _SearchInDisplayText;
			set
			{
				if (value != _SearchInDisplayText)
				{
					_SearchInDisplayText = value;
					// The handler is detached so the item swap and the selection changes below do
					// not run SearchOptionChanged and Reset; it is reattached at the end.
					_AspectsComboBox.SelectedIndexChanged -= SearchOptionChanged;

					// Turning the flag on inserts a DisplayText item at the position of its enum
					// value and removes the item at TextField's enum position. Turning it off does
					// the reverse.
					FindAspect level = SearchAspect;
					FindAspect displayTextIndex = FindAspect.TextField;
					FindAspect textFieldIndex = FindAspect.DisplayText;
					if (_SearchInDisplayText)
					{
						displayTextIndex = FindAspect.DisplayText;
						textFieldIndex = FindAspect.TextField;
					}
					_AspectsComboBox.Items.Insert((int)displayTextIndex, new ImageComboBoxItem(FindAspectConverter.ConvertToString(displayTextIndex), displayTextIndex, (int)displayTextIndex));
					_AspectsComboBox.Items.RemoveAt((int)textFieldIndex);
					// If one of the two swapped aspects was selected, the selection moves to the
					// newly inserted item; turning the flag on selects DisplayText either way.
					if (level == FindAspect.TextField || level == FindAspect.DisplayText)
					{
						_AspectsComboBox.SelectedValue = displayTextIndex;
					}
					if (_SearchInDisplayText)
					{
						_AspectsComboBox.SelectedValue = FindAspect.DisplayText;
					}
					_AspectsComboBox.SelectedIndexChanged += SearchOptionChanged;
				}
			}
		}

		/// <summary>
		/// When set and All Pages is chosen, the report's master page is placed ahead of the normal
		/// pages before the page list is rotated.
		/// </summary>
		public bool MasterPageSearchable { get; set; }
		#endregion

		#region Methods

		/// <summary>
		/// Fills the aspect combo box with each FindAspect value except DisplayText and
		/// BrokenDataBinding, in enum order.
		/// </summary>
		private void InitializeDialog()
		{
			foreach (FindAspect aspect in Enum.GetValues(typeof(FindAspect)))
			{
				switch (aspect)
				{
					case FindAspect.DisplayText:
					case FindAspect.BrokenDataBinding:
						break;
					default:
						_AspectsComboBox.Items.Add(new ImageComboBoxItem(FindAspectConverter.ConvertToString(aspect), aspect, (int)aspect));
						break;
				}
			}

			_AspectsComboBox.SelectedValue = FindAspect.All;
			// Hooked only after the initial selection, so setting All does not trigger a reset.
			_AspectsComboBox.SelectedIndexChanged += SearchOptionChanged;

			_ResultListView.LargeImageList = _AspectsImageList;
			_ResultListView.SmallImageList = _AspectsImageList;

			// With no results yet, the object column spans the whole list width.
			_ObjectColumnHeader.Width = _ResultListView.ClientSize.Width;
		}

		private void OnItemFound(MatchingItem item)
		{
			if (ItemFound != null)
			{
				ItemFound(item);
			}
		}

		protected virtual void SearchOptionChanged(object sender, EventArgs e)
		{
			Reset();
			SearchOptionsChanged = true;

			if (sender == _AspectsComboBox)
			{
				_SearchPhraseTextBox.Focus();
			}

			if (sender == _SearchPhraseTextBox)
			{
				// Only phrase edits toggle the buttons, so they stay disabled while the phrase is
				// empty.
				_FindNextButton.Enabled = _FindAllButton.Enabled = !string.IsNullOrEmpty(_SearchPhraseTextBox.Text);
			}
			if (SearchAspect == FindAspect.BrokenDataBinding)
			{
				_FindNextButton.Enabled = _FindAllButton.Enabled = true;
				_SearchPhraseTextBox.Text = "";
			}

			// BrokenDataBinding needs no phrase, so the phrase box and both match options are
			// disabled for it.
			_SearchPhraseTextBox.Enabled = _CaseSensitiveCheckBox.Enabled = _WholeWordOnlyCheckBox.Enabled = !(SearchAspect == FindAspect.BrokenDataBinding);
		}

		private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// With the DataBinding aspect, a typed '/' is swallowed and never reaches the phrase.
			if (SearchAspect == FindAspect.DataBinding && e.KeyChar == '/') //online dont extend path
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// A true result with a zero match count marks a found property rather than a listed match.
		/// A false result wraps around: with more than one match it jumps back to the first; with
		/// exactly one it reports the end and stays on it; with none it clears the list, rewinds
		/// and removes highlights.
		/// </summary>
		protected virtual void FindNextButton_Click(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(_SearchPhraseTextBox.Text) || SearchAspect == FindAspect.BrokenDataBinding)
			{
				RefreshFindHelper();

				if (FindHelper.FindNextMatch())
				{
					if (FindHelper.NumberOfMatches == 0)
					{
						// found searched property e.g. "broken data binding"
						// display result as single item list
						CreatePreview();
					}
					else
					{
						ShowMatchingElementObject();
					}
				}
				else
				{
					if (FindHelper.NumberOfMatches > 1)
					{
						FindHelper.SkipToMatch(0);
						ShowMatchingElementObject();
					}
					else if (FindHelper.NumberOfMatches == 1)
					{
						MessageBox.Show(this, ResourceHelper.Get<FindHelper>("SearchFinishedWithoutFurtherResultsMessage"), ResourceHelper.Get<FindHelper>("SearchFinishedHeadline"), MessageBoxButtons.OK, MessageBoxIcon.Information);
						FindHelper.SkipToMatch(0);
						_ResultListView.Focus();
					}
					else
					{
						ClearPreview();
						MessageBox.Show(this, ResourceHelper.Get<FindHelper>(FindHelper.HasSearchResults ? "SearchFinishedWithoutFurtherResultsMessage" : "SearchFinishedWithoutResultsMessage"), ResourceHelper.Get<FindHelper>("SearchFinishedHeadline"), MessageBoxButtons.OK, MessageBoxIcon.Information);
						FindHelper.SkipToStart();
						_Controller.SelectionHighlighter.ClearHighlights();
					}
				}
			}
		}

		/// <summary>
		/// Forces a fresh search even when options are unchanged, then runs FindAllMatches inside a
		/// modal status dialog whose cancel button is hidden.
		/// </summary>
		protected virtual void FindAllButton_Click(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(_SearchPhraseTextBox.Text) || SearchAspect == FindAspect.BrokenDataBinding)
			{
				SearchOptionsChanged = true;
				ClearPreview();
				RefreshFindHelper();

				// Ensures the window is at least 104 pixels taller than its minimum so the result
				// list has room. For example, with a minimum of 200 and a height of 250, the gap
				// is 50, so the height becomes 304.
				if (Size.Height - MinimumSize.Height < 104)
				{
					Size = new Size(Size.Width, MinimumSize.Height + 104);
				}

				ShowUpdateIcon(true);

				using (StatusDialog dlg = new StatusDialog())
				{
					dlg.CancelButtonEnabled = false;
					dlg.CancelButtonVisible = false;
					dlg.ProgressVisible = true;
					dlg.Initialize((a, b) => FindHelper.FindAllMatches(dlg.Notifier));
					dlg.ShowDialog(this);
				}
				// The list is built only if there are matches and the first advance succeeds;
				// otherwise the user is told and the search is reset.
				if (FindHelper.NumberOfMatches > 0 && FindHelper.FindNextMatch())
				{
					CreatePreview();

					if (FindHelper.SearchResultExceedsLimit)
					{
						MessageBox.Show(this, ResourceHelper.Format<FindHelper>("SearchFinishedWithExceededLimitMessage", 1000), ResourceHelper.Get<FindHelper>("SearchFinishedHeadline"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
				else
				{
					ShowUpdateIcon(false);
					MessageBox.Show(this, ResourceHelper.Get<FindHelper>(FindHelper.HasSearchResults ? "SearchFinishedWithoutFurtherResultsMessage" : "SearchFinishedWithoutResultsMessage"), ResourceHelper.Get<FindHelper>("SearchFinishedHeadline"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					Reset();
				}
			}
		}

		/// <summary>
		/// The amount to hide or show is the panel height minus the button height minus 8; for
		/// example, a 90-pixel panel and a 23-pixel button give 59. When shrinking, MinimumSize is
		/// lowered before Size so Size is not clamped to the old minimum. When growing, Size is
		/// raised first so the new minimum never exceeds the current size.
		/// </summary>
		private void OptionsButton_Click(object sender, EventArgs e)
		{
			int optionsSize = _OptionsPanel.Size.Height - _OptionsButton.Size.Height - 8;
			if (_OptionsPanel.Enabled)
			{
				_OptionsPanel.Visible = _OptionsPanel.Enabled = false;
				_TabControl.Size = new Size(_TabControl.Size.Width, _TabControl.Size.Height - optionsSize);
				MinimumSize = new Size(MinimumSize.Width, MinimumSize.Height - optionsSize);
				Size = new Size(Size.Width, Size.Height - optionsSize);
				_TopPanel.Size = new Size(_TopPanel.Size.Width, _TopPanel.Size.Height - optionsSize);
			}
			else
			{
				_OptionsPanel.Visible = _OptionsPanel.Enabled = true;
				_TabControl.Size = new Size(_TabControl.Size.Width, _TabControl.Size.Height + optionsSize);
				Size = new Size(Size.Width, Size.Height + optionsSize);
				MinimumSize = new Size(MinimumSize.Width, MinimumSize.Height + optionsSize);
				_TopPanel.Size = new Size(_TopPanel.Size.Width, _TopPanel.Size.Height + optionsSize);
			}

			UpdateOptionsButtonText();
		}

		private void UpdateOptionsButtonText()
		{
			// The appended arrows show whether the options are currently expanded or collapsed.
			_OptionsButton.Text = ResourceHelper.Get<FindDialog>("_OptionsButton.Text") + (_OptionsPanel.Enabled ? " < <" : " > >");
		}

		private void ShowUpdateIcon(bool show)
		{
			if (show)
			{
				_ProgressBar.Visible = true;
				// The progress bar shares _MainPanel with the result list, so it is brought to the
				// front to stay visible.
				_ProgressBar.BringToFront();
			}
			else
			{
				_ProgressBar.Visible = false;
			}
		}

		/// <summary>
		/// Does nothing unless an option changed since the last initialization, so repeated Find
		/// Next calls keep their position.
		/// </summary>
		private void RefreshFindHelper()
		{
			if (SearchOptionsChanged)
			{
				List<Page> pages;

				if (_AllPagesRadioButton.Checked)
				{
					pages = _Controller.Report.Pages.ToList();
					if (MasterPageSearchable)
					{
						pages.Insert(0, _Controller.Report.MasterPage);
					}

					// Rotates the list so the search starts at the selected page. For pages
					// [P0,P1,P2,P3] with index 2, the result is [P2,P3,P0,P1]. With the master
					// page in front the shift becomes 3, giving [P2,P3,M,P0,P1]. An index of -1
					// leaves the order unchanged.
					int nextPageShift = _Controller.SelectedPage.PageIndex;
					if (nextPageShift > -1)
					{
						if (MasterPageSearchable)
						{
							nextPageShift++;
						}
						List<Page> shiftedPages = new List<Page>(pages.Count);
						shiftedPages.AddRange(pages.GetRange(nextPageShift, pages.Count - nextPageShift));
						shiftedPages.AddRange(pages.GetRange(0, nextPageShift));
						pages = shiftedPages;
					}
				}
				else
				{
					pages = new List<Page> { _Controller.SelectedPage };
				}

				// The regex may be null, either for an empty phrase or for a pattern that failed
				// to compile.
				FindHelper.InitSearch(_Controller.Report, pages.ToArray(),
										 _AspectsComboBox.SelectedValue != null
											 ? (FindAspect)_AspectsComboBox.SelectedValue
											 : FindAspect.TextField, CreateRegexFromSearchString());
				FindHelper.SearchInDisplayText = SearchInDisplayText;
				SearchOptionsChanged = false;
			}
		}

		/// <summary>
		/// Converts the phrase's wildcards through RegExTools and optionally wraps the pattern in
		/// \b word boundaries. It returns null for an empty phrase or an invalid pattern, and
		/// matching ignores case unless Case Sensitive is checked.
		/// </summary>
		private Regex CreateRegexFromSearchString()
		{
			if (string.IsNullOrEmpty(_SearchPhraseTextBox.Text))
			{
				return null;
			}

			string pattern = _SearchPhraseTextBox.Text;
			pattern = RegExTools.ExtendedWildcardToRegexPattern(pattern, false);

			if (_WholeWordOnlyCheckBox.Checked)
			{
				pattern = "\\b" + pattern + "\\b";
			}

			try
			{
				return new Regex(pattern, _CaseSensitiveCheckBox.Checked ? RegexOptions.None : RegexOptions.IgnoreCase);
			}
			catch (ArgumentException e)
			{
				Log.Error("Exception while creating regular expression: '" + pattern + "'", e);
				return null;
			}
		}

		private void ShowMatchingElementObject()
		{
			if (FindHelper.CurrentMatch != null)
			{
				// jump to matching element
				string itemName =
					FindHelper.CurrentMatch.Target is Page
						? ((Page)FindHelper.CurrentMatch.Target).ID.ToString()
						: FindHelper.CurrentMatch.Page.ID + "_" + ((Element.Element)FindHelper.CurrentMatch.Target).ID;

				if (!_ResultListView.SelectedItems.ContainsKey(itemName))
				{
					if (_ResultListView.Items.ContainsKey(itemName))
					{
						// The selection handler is detached so selecting the item here does not
						// call SkipToMatch and re-enter this method.
						_ResultListView.ItemSelectionChanged -= ListViewResult_ItemSelectionChanged;
						_ResultListView.SelectedItems.Clear();
						_ResultListView.Items[itemName].Selected = true;
						_ResultListView.Items[itemName].EnsureVisible();
						_ResultListView.Focus();
						_ResultListView.ItemSelectionChanged += ListViewResult_ItemSelectionChanged;
					}
				}
				// ItemFound is raised even when no list item carries the key, as in a Find Next
				// before Find All.
				OnItemFound(FindHelper.CurrentMatch);
			}
		}


		/// <summary>
		/// Uses the list index as the match index, which holds because CreatePreview adds items in
		/// the order FindNextMatch returned them.
		/// </summary>
		private void ListViewResult_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (FindHelper.CurrentMatch != null && _ResultListView.SelectedItems.Count == 1)
			{
				ListViewItem item = _ResultListView.SelectedItems[0];
				FindHelper.SkipToMatch(item.Index);
				OnItemFound(FindHelper.CurrentMatch);
			}
		}

		private void ListViewResult_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (e.IsSelected)
			{
				FindHelper.SkipToMatch(e.ItemIndex);
				ShowMatchingElementObject();
			}
			else
			{
				// Deselecting an item removes the highlights shown for it.
				_Controller.SelectionHighlighter.ClearHighlights();
			}
		}

		/// <summary>
		/// Discards the current search, results and highlights, and forces re-initialization on the
		/// next Find.
		/// </summary>
		protected virtual void Reset()
		{
			FindHelper.ResetSearch();
			SearchOptionsChanged = true;
			ClearPreview();
			_Controller.SelectionHighlighter.ClearHighlights();
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!DesignMode && !_DialogOpened)
			{
				Size = MinimumSize;
				// Starts at minimum size and runs the options toggle once; the panel starts
				// enabled, so this collapses it.
				OptionsButton_Click(_OptionsButton, EventArgs.Empty);
				_DialogOpened = true;
			}

			base.OnLoad(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			// Puts the caret in the phrase box each time the dialog is activated.
			_SearchPhraseTextBox.Focus();
			_SearchPhraseTextBox.Select();

			base.OnActivated(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			Reset();

			// A modeless dialog cancels the close and only hides, so the same instance can be
			// shown again; a modal one closes normally.
			if (!Modal)
			{
				e.Cancel = true;
				Hide();
				Owner.BringToFront();
			}

			base.OnFormClosing(e);
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void Controller_ReportChanged(object sender, EventArgs e)
		{
			// A hidden or modal dialog keeps its state when the report changes.
			if (!Modal && Visible)
			{
				Reset();
			}
		}

		private void ClearPreview()
		{
			_ResultListView.BeginUpdate();
			_ResultListView.Items.Clear();
			_ResultListView.Groups.Clear();
			_ResultListView.EndUpdate();
		}

		/// <summary>
		/// Collects every match by walking FindHelper from the start, then rewinds and advances
		/// once so the current match is the first result again. Items are grouped per page ID under
		/// a caption of the page number plus any localized description, and the first item is
		/// selected at the end.
		/// </summary>
		protected virtual void CreatePreview()
		{
			ClearPreview();

			if (FindHelper.NumberOfMatches > 0 || FindHelper.CurrentMatch != null)
			{
				ShowUpdateIcon(true);

				try
				{
					_ResultListView.BeginUpdate();
					List<MatchingItem> matchingItemList = new List<MatchingItem>();
					if (FindHelper.NumberOfMatches == 0)
					{// found searched property e.g. "broken data binding" => only a single preview item
						matchingItemList.Add(FindHelper.CurrentMatch);
					}
					else
					{
						FindHelper.SkipToStart();
						while (FindHelper.FindNextMatch())
						{
							matchingItemList.Add(FindHelper.CurrentMatch);
						}

						// restore the current match to the first search result
						FindHelper.SkipToStart();
						FindHelper.FindNextMatch();
					}

					Dictionary<PageID, ListViewGroup> groupMap = new Dictionary<PageID, ListViewGroup>();
					foreach (MatchingItem matchingItem in matchingItemList)
					{
						//create page group
						if (!groupMap.ContainsKey(matchingItem.Page.ID))
						{
							string groupCaption = ResourceHelper.Get<FindHelper>("PageString") + " " + matchingItem.PageNumber;
							if (!string.IsNullOrEmpty(matchingItem.Page.GetLocalizedPageDescription())) groupCaption += ": " + matchingItem.Page.GetLocalizedPageDescription();
							ListViewGroup newGroup = new ListViewGroup(groupCaption);
							groupMap.Add(matchingItem.Page.ID, newGroup);
						}
						//create preview items
						ListViewItem newItem = new ListViewItem(matchingItem.Text);
						newItem.SubItems.Add(matchingItem.ElementName);
						newItem.Group = groupMap[matchingItem.Page.ID];
						newItem.Name = matchingItem.Target is Page ? ((Page)matchingItem.Target).ID.ToString() : matchingItem.Page.ID + "_" + ((Element.Element)matchingItem.Target).ID;
						newItem.Tag = matchingItem;
						newItem.ImageIndex = matchingItem.ImageIndex;
						newItem.ToolTipText = matchingItem.ElementName + ": " + Environment.NewLine + matchingItem.Text;
						_ResultListView.Items.Add(newItem);
					}

					_ResultListView.Groups.AddRange(groupMap.Values.ToArray());
					UpdateResultsView();
					_ResultListView.EndUpdate();
				}
				finally
				{
					// Hides the progress bar even if building the list throws.
					ShowUpdateIcon(false);
				}

				//go to first item
				ShowMatchingElementObject();
			}
		}

		/// <summary>
		/// The object column is at least 50 pixels and fills the width left beside the type column.
		/// For example, with a 400-pixel client area, a 120-pixel type column and 150 pixels of
		/// content, the width is max(150, 280) = 280.
		/// </summary>
		protected virtual void UpdateResultsView()
		{
			if (_ResultListView.Items.Count > 0)
			{
				_ObjectColumnHeader.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				_ObjectColumnHeader.Width = Math.Max(_ObjectColumnHeader.Width, Math.Max(50, _ResultListView.ClientSize.Width - _TypeColumnHeader.Width));
			}
			else
			{
				_ObjectColumnHeader.Width = Math.Max(50, _ResultListView.ClientSize.Width - _TypeColumnHeader.Width);
			}
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			if (_Controller != null)
			{
				// Removes the handler added in the constructor so the controller's event no longer
				// references this form.
				_Controller.ReportChanged -= Controller_ReportChanged;
			}

			base.Dispose(disposing);

		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer layout. It wires every search option to SearchOptionChanged, makes Find Next
		/// the accept button and Close the cancel button, and loads the aspect images from
		/// resources.
		/// </summary>
		private void InitializeComponent()
		{
			var lblAspect = new System.Windows.Forms.Label();
			var lblFind = new System.Windows.Forms.Label();
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindDialog));
			this._WholeWordOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this._AllPagesRadioButton = new System.Windows.Forms.RadioButton();
			this._CaseSensitiveCheckBox = new System.Windows.Forms.CheckBox();
			this._CurrentPageRadioButton = new System.Windows.Forms.RadioButton();
			this._TabControl = new System.Windows.Forms.TabControl();
			this._FindTabPage = new System.Windows.Forms.TabPage();
			this._FindPictureBox = new System.Windows.Forms.PictureBox();
			this._CloseButton = new System.Windows.Forms.Button();
			this._FindAllButton = new System.Windows.Forms.Button();
			this._FindNextButton = new System.Windows.Forms.Button();
			this._SearchPhraseTextBox = new System.Windows.Forms.TextBox();
			this._AspectsImageList = new System.Windows.Forms.ImageList(this.components);
			this._ResultListView = new System.Windows.Forms.ListView();
			this._ObjectColumnHeader = new System.Windows.Forms.ColumnHeader();
			this._TypeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this._Tooltip = new System.Windows.Forms.ToolTip(this.components);
			this._AspectsComboBox = new Zenlelio.WELVIREL.Controls.ImageComboBox();
			this._OptionsPanel = new System.Windows.Forms.Panel();
			this._OptionsButton = new System.Windows.Forms.Button();
			this._TopPanel = new System.Windows.Forms.Panel();
			this._MainPanel = new System.Windows.Forms.Panel();
			this._ProgressBar = new System.Windows.Forms.ProgressBar();
			this._TabControl.SuspendLayout();
			this._FindTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._FindPictureBox)).BeginInit();
			this._OptionsPanel.SuspendLayout();
			this._TopPanel.SuspendLayout();
			this._MainPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblAspect
			// 
			lblAspect.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(lblAspect, "_AspectLabel");
			lblAspect.Name = "_AspectLabel";
			// 
			// lblFind
			// 
			lblFind.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(lblFind, "_FindLabel");
			lblFind.Name = "_FindLabel";
			// 
			// _WholeWordOnlyCheckBox
			// 
			resources.ApplyResources(this._WholeWordOnlyCheckBox, "_WholeWordOnlyCheckBox");
			this._WholeWordOnlyCheckBox.Name = "_WholeWordOnlyCheckBox";
			this._WholeWordOnlyCheckBox.UseVisualStyleBackColor = true;
			this._WholeWordOnlyCheckBox.CheckedChanged += new System.EventHandler(this.SearchOptionChanged);
			// 
			// _AllPagesRadioButton
			// 
			resources.ApplyResources(this._AllPagesRadioButton, "_AllPagesRadioButton");
			this._AllPagesRadioButton.Checked = true;
			this._AllPagesRadioButton.Name = "_AllPagesRadioButton";
			this._AllPagesRadioButton.TabStop = true;
			this._AllPagesRadioButton.UseVisualStyleBackColor = true;
			this._AllPagesRadioButton.CheckedChanged += new System.EventHandler(this.SearchOptionChanged);
			// 
			// _CaseSensitiveCheckBox
			// 
			resources.ApplyResources(this._CaseSensitiveCheckBox, "_CaseSensitiveCheckBox");
			this._CaseSensitiveCheckBox.Name = "_CaseSensitiveCheckBox";
			this._CaseSensitiveCheckBox.UseVisualStyleBackColor = true;
			this._CaseSensitiveCheckBox.CheckedChanged += new System.EventHandler(this.SearchOptionChanged);
			// 
			// _CurrentPageRadioButton
			// 
			resources.ApplyResources(this._CurrentPageRadioButton, "_CurrentPageRadioButton");
			this._CurrentPageRadioButton.Name = "_CurrentPageRadioButton";
			this._CurrentPageRadioButton.UseVisualStyleBackColor = true;
			this._CurrentPageRadioButton.CheckedChanged += new System.EventHandler(this.SearchOptionChanged);
			// 
			// _TabControl
			// 
			this._TabControl.Controls.Add(this._FindTabPage);
			resources.ApplyResources(this._TabControl, "_TabControl");
			this._TabControl.Name = "_TabControl";
			this._TabControl.SelectedIndex = 0;
			// 
			// _FindTabPage
			// 
			this._FindTabPage.BackColor = System.Drawing.SystemColors.Window;
			this._FindTabPage.Controls.Add(this._FindPictureBox);
			resources.ApplyResources(this._FindTabPage, "_FindTabPage");
			this._FindTabPage.Name = "_FindTabPage";
			// 
			// _FindPictureBox
			// 
			resources.ApplyResources(this._FindPictureBox, "_FindPictureBox");
			this._FindPictureBox.BackColor = System.Drawing.SystemColors.Window;
			this._FindPictureBox.Image = global::Icons48.find;
			this._FindPictureBox.Name = "_FindPictureBox";
			this._FindPictureBox.TabStop = false;
			// 
			// _CloseButton
			// 
			resources.ApplyResources(this._CloseButton, "_CloseButton");
			this._CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._CloseButton.Name = "_CloseButton";
			this._CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// _FindAllButton
			// 
			resources.ApplyResources(this._FindAllButton, "_FindAllButton");
			this._FindAllButton.Name = "_FindAllButton";
			this._FindAllButton.UseVisualStyleBackColor = true;
			this._FindAllButton.Click += new System.EventHandler(this.FindAllButton_Click);
			// 
			// _FindNextButton
			// 
			resources.ApplyResources(this._FindNextButton, "_FindNextButton");
			this._FindNextButton.Name = "_FindNextButton";
			this._FindNextButton.UseVisualStyleBackColor = true;
			this._FindNextButton.Click += new System.EventHandler(this.FindNextButton_Click);
			// 
			// _SearchPhraseTextBox
			// 
			resources.ApplyResources(this._SearchPhraseTextBox, "_SearchPhraseTextBox");
			this._SearchPhraseTextBox.BackColor = System.Drawing.SystemColors.Window;
			this._SearchPhraseTextBox.Name = "_SearchPhraseTextBox";
			this._Tooltip.SetToolTip(this._SearchPhraseTextBox, resources.GetString("_SearchPhraseTextBox.ToolTip"));
			this._SearchPhraseTextBox.TextChanged += new System.EventHandler(this.SearchOptionChanged);
			this._SearchPhraseTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			// 
			// _AspectsImageList
			// 
			this._AspectsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_AspectsImageList.ImageStream")));
			this._AspectsImageList.TransparentColor = System.Drawing.Color.Transparent;
			this._AspectsImageList.Images.SetKeyName(0, "find.png");
			this._AspectsImageList.Images.SetKeyName(1, "document.png");
			this._AspectsImageList.Images.SetKeyName(2, "comment.png");
			this._AspectsImageList.Images.SetKeyName(3, "comment.png");
			this._AspectsImageList.Images.SetKeyName(4, "objects_group.png");
			this._AspectsImageList.Images.SetKeyName(5, "documents.png");
			this._AspectsImageList.Images.SetKeyName(6, "method.png");
			this._AspectsImageList.Images.SetKeyName(7, "ov_error.png");
			this._AspectsImageList.Images.SetKeyName(8, "warning.png");
			this._AspectsImageList.Images.SetKeyName(9, "ov_error.png");
			// 
			// _ResultListView
			// 
			resources.ApplyResources(this._ResultListView, "_ResultListView");
			this._ResultListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._ObjectColumnHeader,
            this._TypeColumnHeader});
			this._ResultListView.FullRowSelect = true;
			this._ResultListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._ResultListView.HideSelection = false;
			this._ResultListView.Name = "_ResultListView";
			this._ResultListView.ShowItemToolTips = true;
			this._ResultListView.TileSize = new System.Drawing.Size(200, 30);
			this._ResultListView.UseCompatibleStateImageBehavior = false;
			this._ResultListView.View = System.Windows.Forms.View.Details;
			this._ResultListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.ListViewResult_ItemSelectionChanged);
			this._ResultListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListViewResult_MouseDoubleClick);
			// 
			// _ObjectColumnHeader
			// 
			resources.ApplyResources(this._ObjectColumnHeader, "_ObjectColumnHeader");
			// 
			// _TypeColumnHeader
			// 
			resources.ApplyResources(this._TypeColumnHeader, "_TypeColumnHeader");
			// 
			// _Tooltip
			// 
			this._Tooltip.AutomaticDelay = 100;
			this._Tooltip.AutoPopDelay = 10000;
			this._Tooltip.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
			this._Tooltip.InitialDelay = 100;
			this._Tooltip.ReshowDelay = 20;
			this._Tooltip.ShowAlways = true;
			// 
			// _AspectsComboBox
			// 
			resources.ApplyResources(this._AspectsComboBox, "_AspectsComboBox");
			this._AspectsComboBox.ImageList = this._AspectsImageList;
			this._AspectsComboBox.Name = "_AspectsComboBox";
			// 
			// _OptionsPanel
			// 
			resources.ApplyResources(this._OptionsPanel, "_OptionsPanel");
			this._OptionsPanel.BackColor = System.Drawing.SystemColors.Window;
			this._OptionsPanel.Controls.Add(this._AllPagesRadioButton);
			this._OptionsPanel.Controls.Add(this._WholeWordOnlyCheckBox);
			this._OptionsPanel.Controls.Add(this._CurrentPageRadioButton);
			this._OptionsPanel.Controls.Add(this._CaseSensitiveCheckBox);
			this._OptionsPanel.Name = "_OptionsPanel";
			// 
			// _OptionsButton
			// 
			resources.ApplyResources(this._OptionsButton, "_OptionsButton");
			this._OptionsButton.Name = "_OptionsButton";
			this._OptionsButton.UseVisualStyleBackColor = true;
			this._OptionsButton.Click += new System.EventHandler(this.OptionsButton_Click);
			// 
			// _TopPanel
			// 
			resources.ApplyResources(this._TopPanel, "_TopPanel");
			this._TopPanel.Controls.Add(lblAspect);
			this._TopPanel.Controls.Add(this._AspectsComboBox);
			this._TopPanel.Controls.Add(lblFind);
			this._TopPanel.Controls.Add(this._SearchPhraseTextBox);
			this._TopPanel.Controls.Add(this._OptionsButton);
			this._TopPanel.Controls.Add(this._OptionsPanel);
			this._TopPanel.Controls.Add(this._TabControl);
			this._TopPanel.Name = "_TopPanel";
			// 
			// _MainPanel
			// 
			resources.ApplyResources(this._MainPanel, "_MainPanel");
			this._MainPanel.Controls.Add(this._ProgressBar);
			this._MainPanel.Controls.Add(this._ResultListView);
			this._MainPanel.Controls.Add(this._CloseButton);
			this._MainPanel.Controls.Add(this._FindNextButton);
			this._MainPanel.Controls.Add(this._FindAllButton);
			this._MainPanel.Name = "_MainPanel";
			// 
			// _ProgressBar
			// 
			resources.ApplyResources(this._ProgressBar, "_ProgressBar");
			this._ProgressBar.BackColor = System.Drawing.SystemColors.Window;
			this._ProgressBar.Name = "_ProgressBar";
			this._ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			// 
			// FindDialog
			// 
			this.AcceptButton = this._FindNextButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this._CloseButton;
			this.Controls.Add(this._MainPanel);
			this.Controls.Add(this._TopPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this._TabControl.ResumeLayout(false);
			this._FindTabPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._FindPictureBox)).EndInit();
			this._OptionsPanel.ResumeLayout(false);
			this._OptionsPanel.PerformLayout();
			this._TopPanel.ResumeLayout(false);
			this._TopPanel.PerformLayout();
			this._MainPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}

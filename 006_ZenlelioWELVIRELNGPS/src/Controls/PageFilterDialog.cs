/*
 * Lets the user edit a page filter: each handler writes its change into the held PageFilter as
 * soon as a control changes, and the OK button (both accept and cancel button) just closes the
 * form. The constructor snapshots the pages and keeps the filter reference. OnShown copies the
 * filter's state into the radio buttons and check boxes. Selecting a tab rebuilds the name/group,
 * keyword or always-visible list from the pages and the filter. While the code sets check states
 * itself, the matching handlers are unsubscribed, so those changes don't flow back into the
 * filter.
 */
namespace Zenlelio.WELVIREL.NGPS.Controls
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Globalization;
  using System.Linq;
  using System.Windows.Forms;
  using Zenlelio.WELVIREL.PiWeb.Common.Collections;
  using Zenlelio.WELVIREL.PiWeb.Common.Localization;
  using static Zenlelio.WELVIREL.Globals.LocalizableStringExtensions;


  /// <summary>
  /// Dialog to filter pages
  /// </summary>
  public partial class PageFilterDialog : Form
  {
    /// <summary>
    /// One row of the name/group or always-visible list. Name is the raw key that goes into
    /// ListViewItem.Tag and into the filter, DisplayName is the localized text shown, and Tooltip
    /// lists the page numbers that carry the key.
    /// </summary>
    private class FilterInfo
    {
      public FilterInfo(string name, string tooltip, string displayName)
      {
        this.Name = name;
        this.Tooltip = tooltip;
        this.DisplayName = displayName;
      }

      public string Name { get; private set; }
      public string Tooltip { get; private set; }
      public string DisplayName { get; private set; }
    }


    /// <summary>
    /// The filter being edited. Its members are overwritten directly by the handlers below.
    /// </summary>
    private PageFilter _PageFilter;
    /// <summary>
    /// Fixed array of the pages taken in the constructor. Every list the dialog shows is derived
    /// from it.
    /// </summary>
    private Page[] _AllPages;
    /// <summary>
    /// When true, GetGroups, GetPageDescriptions and GetKeywords also take pages whose Visible is
    /// false.
    /// </summary>
    private bool _IgnoreVisibleProperty;


    /// <summary>
    /// Creates a new instance of <see cref="PageFilterDialog"/>.
    /// </summary>
    /// <param name="report">The report to show the page filer dialog for</param>
    /// <param name="extended">Indicates whether all four filter options should be shown</param>
    /// <param name="ignoreVisibleProperty">if set to <c>true</c> invisible pages are shown too</param>
    public PageFilterDialog(Report report, bool extended = true, bool ignoreVisibleProperty = false)
      : this(report.Pages.AllPages.ToArray(), report.Pages.PageFilter, extended, ignoreVisibleProperty)
    {
    }


    /// <summary>
    /// Creates a new instance of <see cref="PageFilterDialog"/>.
    /// </summary>
    /// <param name="allPages">all pages in the report</param>
    /// <param name="filter">Currently used filter</param>
    /// <param name="extended">Indicates whether all four filter options should be shown</param>
    /// <param name="ignoreVisibleProperty">if set to <c>true</c> invisible pages are shown too</param>
    public PageFilterDialog(IEnumerable<Page> allPages, PageFilter filter, bool extended = true, bool ignoreVisibleProperty = false)
    {
      // Must run first: it creates the controls that the lines below remove or subscribe to.
      this.InitializeComponent();

      Globals.Globals.ApplyDefaultControlFont(this);

      // Copied to an array so the sequence is enumerated once and the repeated queries below run
      // over a fixed set.
      this._AllPages = allPages.ToArray();
      this._PageFilter = filter;
      this._IgnoreVisibleProperty = ignoreVisibleProperty;

      // The non-extended dialog drops the measured-data and always-visible tabs. Their controls
      // still exist and OnShown still sets them, but they can no longer be selected.
      if (!extended)
      {
        this._TabControl.Controls.Remove(this._MeasuredData_TabPage);
        this._TabControl.Controls.Remove(this._AllwaysVisiblePages_TabPage);
      }

      // Hooked here, not in the designer. The first tab's list is filled by OnShown, and each
      // later tab switch refills the chosen list.
      this._TabControl.SelectedIndexChanged += this.TabControl_SelectedIndexChanged;
    }


    /// <summary>
    /// Rebuilds on every selection, so a list reflects filter changes made meanwhile, e.g. a switch
    /// between name and group mode. The measured-data tab needs no refresh because only its own
    /// handlers change what it shows.
    /// </summary>
    private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this._TabControl.SelectedTab == this._NameOrGroupFilter_TabPage)
      {
        this.UpdateNameOrGroupListBox();
      }
      else if (this._TabControl.SelectedTab == this._KeywordFilter_TabPage)
      {
        this.UpdateKeywordListBox();
      }
      else if (this._TabControl.SelectedTab == this._AllwaysVisiblePages_TabPage)
      {
        this.UpdateAdditionalPagesListBox();
      }
    }


    /// <summary>Raises the <see cref="E:System.Windows.Forms.Form.Shown" /> event.</summary>
    /// <param name="e">An <see cref="T:Eventargs" /> that contains the event data.</param>
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      // Unhooked so setting Checked below doesn't run FilterByRadioButton_CheckedChanged and
      // overwrite the filter before it has been read. The designer hooks only the name button;
      // both buttons are hooked at the end of this block.
      this._FilterByNameRadioButton.CheckedChanged -= this.FilterByRadioButton_CheckedChanged;

      // Group is set before name. If both filters are active, checking the name button unchecks
      // the group button, so name wins; if neither is active, name is the default.
      this._FilterByGroupRadioButton.Checked = this._PageFilter.GroupFilter.IsActive;
      this._FilterByNameRadioButton.Checked = this._PageFilter.NameFilter.IsActive;

      if (!this._FilterByGroupRadioButton.Checked && !this._FilterByNameRadioButton.Checked)
      {
        this._FilterByNameRadioButton.Checked = true;
      }

      this._FilterByNameRadioButton.CheckedChanged += this.FilterByRadioButton_CheckedChanged;
      this._FilterByGroupRadioButton.CheckedChanged += this.FilterByRadioButton_CheckedChanged;

      // Filled here because the first tab is already selected and SelectedIndexChanged doesn't
      // fire for it.
      this.UpdateNameOrGroupListBox();

      // Same pattern as above for the measured-data controls, so restoring them from the filter
      // writes nothing back.
      this._NoMeasDataFilterRadioButton.CheckedChanged -= this.NoMeasDataFilterRadioButton_CheckedChanged;
      this._MeasDataPagesRadioButton.CheckedChanged -= this.NoMeasDataFilterRadioButton_CheckedChanged;
      this._WarningDataPagesRadioButton.CheckedChanged -= this.NoMeasDataFilterRadioButton_CheckedChanged;
      this._ErrorDataPagesRadioButton.CheckedChanged -= this.NoMeasDataFilterRadioButton_CheckedChanged;

      this._WarningLastMeasCheckBox.CheckedChanged -= this.WarningLastMeasCheckBox_CheckedChanged;
      this._ErrorLastMeasCheckBox.CheckedChanged -= this.ErrorLastMeasCheckBox_CheckedChanged;

      // A missing selector checks "no filter". Each selector value checks one radio button, and
      // the LastMeasurement variants also tick the matching check box, e.g.
      // PagesWithErrorsLastMeasurement checks the error radio button and the error check box.
      this._NoMeasDataFilterRadioButton.Checked = !this._PageFilter.PageSelector.HasValue;

      if (this._PageFilter.PageSelector.HasValue)
      {
        this._MeasDataPagesRadioButton.Checked = this._PageFilter.PageSelector.Value == MeasuredDataPageSelector.PagesWithMeasData;
        this._WarningDataPagesRadioButton.Checked = this._PageFilter.PageSelector.Value == MeasuredDataPageSelector.PagesWithWarnings
                                                  || this._PageFilter.PageSelector.Value == MeasuredDataPageSelector.PagesWithWarningsLastMeasurement;
        this._ErrorDataPagesRadioButton.Checked = this._PageFilter.PageSelector.Value == MeasuredDataPageSelector.PagesWithErrors
                                                || this._PageFilter.PageSelector.Value == MeasuredDataPageSelector.PagesWithErrorsLastMeasurement;

        this._WarningLastMeasCheckBox.Checked = this._PageFilter.PageSelector.Value == MeasuredDataPageSelector.PagesWithWarningsLastMeasurement;
        this._ErrorLastMeasCheckBox.Checked = this._PageFilter.PageSelector.Value == MeasuredDataPageSelector.PagesWithErrorsLastMeasurement;
      }

      this._NoMeasDataFilterRadioButton.CheckedChanged += this.NoMeasDataFilterRadioButton_CheckedChanged;
      this._MeasDataPagesRadioButton.CheckedChanged += this.NoMeasDataFilterRadioButton_CheckedChanged;
      this._WarningDataPagesRadioButton.CheckedChanged += this.NoMeasDataFilterRadioButton_CheckedChanged;
      this._ErrorDataPagesRadioButton.CheckedChanged += this.NoMeasDataFilterRadioButton_CheckedChanged;

      this._WarningLastMeasCheckBox.CheckedChanged += this.WarningLastMeasCheckBox_CheckedChanged;
      this._ErrorLastMeasCheckBox.CheckedChanged += this.ErrorLastMeasCheckBox_CheckedChanged;

      // The last-measurement boxes are only usable next to their own radio button.
      this._WarningLastMeasCheckBox.Enabled = this._WarningDataPagesRadioButton.Checked;
      this._ErrorLastMeasCheckBox.Enabled = this._ErrorDataPagesRadioButton.Checked;
    }


    /// <summary>
    /// Ticks or unticks every item with ItemCheck unhooked, so the per-item handler doesn't run
    /// once per row. Then it sets only the filter for the current mode (group or name): null shows
    /// everything, an empty PageNameFilter shows nothing.
    /// </summary>
    private void NameOrGroupAllCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this._NameOrGroupListView.ItemCheck -= this.NameOrGroupListBoxView_ItemChecked;

      foreach (ListViewItem item in this._NameOrGroupListView.Items)
      {
        item.Checked = this._AllNameOrGroupCheckBox.Checked;
      }

      if (this._FilterByGroupRadioButton.Checked)
      {
        this._PageFilter.GroupFilter = this._AllNameOrGroupCheckBox.Checked ? null : new PageNameFilter(new string[0]);
      }
      else
      {
        this._PageFilter.NameFilter = this._AllNameOrGroupCheckBox.Checked ? null : new PageNameFilter(new string[0]);
      }

      this._NameOrGroupListView.ItemCheck += this.NameOrGroupListBoxView_ItemChecked;
    }


    /// <summary>
    /// ItemCheck fires before the item changes, so CheckedItems.Count still holds the old count and
    /// e.NewValue gives the pending state. Example with 5 items: 4 checked and one more being
    /// checked gives Items.Count - 1, so the all-box becomes Checked; 1 checked and being unchecked
    /// gives Unchecked; anything else gives Indeterminate.
    /// </summary>
    private void NameOrGroupListBoxView_ItemChecked(object sender, ItemCheckEventArgs e)
    {
      var allVisible = CheckState.Indeterminate;

      if ((this._NameOrGroupListView.CheckedItems.Count == this._NameOrGroupListView.Items.Count && e.NewValue == CheckState.Checked)
          || (this._NameOrGroupListView.CheckedItems.Count == this._NameOrGroupListView.Items.Count - 1 && e.NewValue == CheckState.Checked))
      {
        allVisible = CheckState.Checked;
      }
      else if (this._NameOrGroupListView.CheckedItems.Count == 1 && e.NewValue == CheckState.Unchecked)
      {
        allVisible = CheckState.Unchecked;
      }

      // Unhooked so setting the all-box doesn't run NameOrGroupAllCheckBox_CheckedChanged, which
      // would re-tick every item.
      this._AllNameOrGroupCheckBox.CheckedChanged -= this.NameOrGroupAllCheckBox_CheckedChanged;
      this._AllNameOrGroupCheckBox.CheckState = allVisible;
      this._AllNameOrGroupCheckBox.CheckedChanged += this.NameOrGroupAllCheckBox_CheckedChanged;

      List<string> newNames;
      if (this._FilterByGroupRadioButton.Checked)
      {
        newNames = this._PageFilter.GroupFilter.VisibleNames.ToList();
      }
      else
      {
        newNames = this._PageFilter.NameFilter.VisibleNames.ToList();
      }

      // An empty name list together with an uncheck is treated as "everything was visible", so the
      // list is first expanded to every name. Example: groups A, B and C with no names listed, and
      // B is unchecked: the list becomes A, B, C and then A, C.
      if (newNames.Count == 0 && e.NewValue != CheckState.Checked)
      {
        if (this._FilterByGroupRadioButton.Checked)
        {
          newNames = this.GetGroups().Select(g => g.Name).ToList();
        }
        else
        {
          newNames = this.GetPageDescriptions().Select(g => g.Name).ToList();
        }
      }

      // Tag holds the raw name, not the localized display text.
      if (e.NewValue == CheckState.Checked)
      {
        newNames.Add((string)this._NameOrGroupListView.Items[e.Index].Tag);
      }
      else
      {
        newNames.Remove((string)this._NameOrGroupListView.Items[e.Index].Tag);
      }

      // If the all-box ended up Checked, the filter becomes null instead of listing every name.
      this.SetVisibleNameGroupFilterItems(newNames.ToArray(), this._AllNameOrGroupCheckBox.CheckState == CheckState.Checked);
    }


    /// <summary>
    /// Writes one filter and clears the other, so pages are never restricted by name and group at
    /// the same time.
    /// </summary>
    private void SetVisibleNameGroupFilterItems(string[] items, bool allVisible)
    {
      if (this._FilterByGroupRadioButton.Checked)
      {
        this._PageFilter.GroupFilter = allVisible ? null : new PageNameFilter(items);
        this._PageFilter.NameFilter = null;
      }
      else
      {
        this._PageFilter.NameFilter = allVisible ? null : new PageNameFilter(items);
        this._PageFilter.GroupFilter = null;
      }
    }


    /// <summary>
    /// Picks groups or page descriptions by mode and reads the matching filter's visible names. It
    /// then repopulates the list with ItemCheck unhooked, so setting Checked writes nothing to the
    /// filter. An inactive filter checks every item whatever VisibleNames holds.
    /// </summary>
    private void UpdateNameOrGroupListBox()
    {
      this._NameOrGroupListView.BeginUpdate();
      this._NameOrGroupListView.ItemCheck -= this.NameOrGroupListBoxView_ItemChecked;

      List<FilterInfo> items;
      if (this._FilterByGroupRadioButton.Checked)
      {
        items = this.GetGroups();
      }
      else
      {
        items = this.GetPageDescriptions();
      }

      HashSet<string> visibleItems;
      var allVisible = false;
      if (this._FilterByGroupRadioButton.Checked)
      {
        visibleItems = new HashSet<string>(this._PageFilter.GroupFilter.VisibleNames);
        allVisible = !this._PageFilter.GroupFilter.IsActive;
      }
      else
      {
        visibleItems = new HashSet<string>(this._PageFilter.NameFilter.VisibleNames);
        allVisible = !this._PageFilter.NameFilter.IsActive;
      }

      this._NameOrGroupListView.Items.Clear();
      // Sorting by DisplayName changes only the shown order; Tag keeps the raw name, so the filter
      // is unaffected.
      foreach (var g in this._SortNameOrGroupCheckBox.Checked ? items.OrderBy(g => g.DisplayName).ToArray() : items.ToArray())
      {
        var listViewItem = new ListViewItem(g.DisplayName);
        listViewItem.Tag = g.Name;
        listViewItem.Checked = allVisible || visibleItems.Contains(g.Name);
        listViewItem.ToolTipText = g.Tooltip;
        this._NameOrGroupListView.Items.Add(listViewItem);
      }

      this._AllNameOrGroupCheckBox.CheckedChanged -= this.NameOrGroupAllCheckBox_CheckedChanged;
      // All-box state: Unchecked when the active filter lists no names, Checked when the filter is
      // inactive, and Indeterminate otherwise, even when the listed names happen to cover every
      // item.
      if (visibleItems.IsEmpty() && !allVisible)
      {
        this._AllNameOrGroupCheckBox.CheckState = CheckState.Unchecked;
      }
      else
      {
        this._AllNameOrGroupCheckBox.CheckState = allVisible ? CheckState.Checked : CheckState.Indeterminate;
      }

      this._AllNameOrGroupCheckBox.CheckedChanged += this.NameOrGroupAllCheckBox_CheckedChanged;
      this._NameOrGroupListView.ItemCheck += this.NameOrGroupListBoxView_ItemChecked;
      this._NameOrGroupListView.EndUpdate();
    }


    /// <summary>
    /// Keyword counterpart of UpdateNameOrGroupListBox. The keyword is both the shown text and the
    /// Tag, and the tooltip lists the pages that carry it.
    /// </summary>
    private void UpdateKeywordListBox()
    {
      this._KeywordListView.BeginUpdate();
      this._KeywordListView.ItemCheck -= this.KeywordListView_ItemCheck;

      var items = this.GetKeywords();
      var visibleItems = new HashSet<string>(this._PageFilter.TagFilter.VisibleNames);
      var allVisible = !this._PageFilter.TagFilter.IsActive;

      this._KeywordListView.Items.Clear();
      foreach (var keyValuePair in this._SortKeywordCheckBox.Checked ? items.OrderBy(g => g.Key).ToArray() : items.ToArray())
      {
        var listViewItem = new ListViewItem(keyValuePair.Key);
        listViewItem.Tag = keyValuePair.Key;
        listViewItem.Checked = allVisible || visibleItems.Contains(keyValuePair.Key);
        listViewItem.ToolTipText = keyValuePair.Value;
        this._KeywordListView.Items.Add(listViewItem);
      }

      this._AllKeywordCheckBox.CheckedChanged -= this.KeywordAllCheckBox_CheckedChanged;
      if (visibleItems.IsEmpty() && !allVisible)
      {
        this._AllKeywordCheckBox.CheckState = CheckState.Unchecked;
      }
      else
      {
        this._AllKeywordCheckBox.CheckState = allVisible ? CheckState.Checked : CheckState.Indeterminate;
      }

      this._AllKeywordCheckBox.CheckedChanged += this.KeywordAllCheckBox_CheckedChanged;

      this._KeywordListView.ItemCheck += this.KeywordListView_ItemCheck;

      this._KeywordListView.EndUpdate();
    }


    /// <summary>
    /// Same prediction from the old count and the pending state as in
    /// NameOrGroupListBoxView_ItemChecked, but it updates TagFilter alone.
    /// </summary>
    private void KeywordListView_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      var allVisible = CheckState.Indeterminate;

      if ((this._KeywordListView.CheckedItems.Count == this._KeywordListView.Items.Count && e.NewValue == CheckState.Checked)
          || (this._KeywordListView.CheckedItems.Count == this._KeywordListView.Items.Count - 1 && e.NewValue == CheckState.Checked))
      {
        allVisible = CheckState.Checked;
      }
      else if (this._KeywordListView.CheckedItems.Count == 1 && e.NewValue == CheckState.Unchecked)
      {
        allVisible = CheckState.Unchecked;
      }

      this._AllKeywordCheckBox.CheckedChanged -= this.KeywordAllCheckBox_CheckedChanged;
      this._AllKeywordCheckBox.CheckState = allVisible;
      this._AllKeywordCheckBox.CheckedChanged += this.KeywordAllCheckBox_CheckedChanged;

      List<string> newNames;
      newNames = this._PageFilter.TagFilter.VisibleNames.ToList();

      // As for names: an empty list with an uncheck is expanded to all keywords before the
      // unchecked one is removed.
      if (newNames.Count == 0 && e.NewValue != CheckState.Checked)
      {
        newNames = this.GetKeywords().Keys.ToList();
      }

      if (e.NewValue == CheckState.Checked)
      {
        newNames.Add((string)this._KeywordListView.Items[e.Index].Tag);
      }
      else
      {
        newNames.Remove((string)this._KeywordListView.Items[e.Index].Tag);
      }

      this._PageFilter.TagFilter = this._AllKeywordCheckBox.CheckState == CheckState.Checked ? null : new PageNameFilter(newNames);
    }


    private void KeywordAllCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // Unhooked so the bulk tick doesn't run KeywordListView_ItemCheck once per item.
      this._KeywordListView.ItemCheck -= this.KeywordListView_ItemCheck;

      foreach (ListViewItem item in this._KeywordListView.Items)
      {
        item.Checked = this._AllKeywordCheckBox.Checked;
      }

      this._KeywordListView.ItemCheck += this.KeywordListView_ItemCheck;
      // Checked clears the keyword filter. Unchecked builds a new filter that lists no keywords.
      this._PageFilter.TagFilter = this._AllKeywordCheckBox.Checked ? null : new PageNameFilter(new string[0]);
    }


    /// <summary>
    /// The list is rebuilt because sort order is applied only while populating.
    /// </summary>
    private void SortKeywordCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.UpdateKeywordListBox();
    }


    /// <summary>
    /// Localizes a group or description key, using the first page of the group as context. An empty
    /// sequence returns the key unchanged.
    /// </summary>
    private string GetLocalizedString(string key, IEnumerable<Page> pages)
    {
      var page = pages.FirstOrDefault();

      if (page == null)
      {
        return key;
      }

      return key.GetLocalizedString(page.Report.SystemInformation, page);
    }


    /// <summary>
    /// One entry per non-empty Group among the pages that count (visible, or all when visibility is
    /// ignored). Each tooltip lists the pages in that group.
    /// </summary>
    private List<FilterInfo> GetGroups()
    {
      return (from s in this._AllPages
              where !string.IsNullOrEmpty(s.Group) && (this._IgnoreVisibleProperty || s.Visible)
              group s by s.Group into g
              select new FilterInfo(g.Key, this.GetPagesTooltip(g), this.GetLocalizedString(g.Key, g))).ToList();
    }


    /// <summary>
    /// Same as GetGroups but keyed by PageDescription; the always-visible list uses it too.
    /// </summary>
    private List<FilterInfo> GetPageDescriptions()
    {
      return (from s in this._AllPages
              where !string.IsNullOrEmpty(s.PageDescription) && (this._IgnoreVisibleProperty || s.Visible)
              group s by s.PageDescription into g
              select new FilterInfo(g.Key, this.GetPagesTooltip(g), this.GetLocalizedString(g.Key, g))).ToList();
    }


    /// <summary>
    /// Collects the distinct keywords of the pages that count, so ToDictionary never sees a
    /// duplicate key. For each keyword it scans the pages again to build a tooltip of every such
    /// page containing it.
    /// </summary>
    private Dictionary<string, string> GetKeywords()
    {
      return (from k in
                (from s in this._AllPages
                 where s.KeywordList != null && (this._IgnoreVisibleProperty || s.Visible)
                 from v in s.KeywordList.Values
                 select v).Distinct().ToArray()
              select new { Keyword = k,
                           Description = this.GetPagesTooltip(from s in this._AllPages
                                                              where s.KeywordList != null && (this._IgnoreVisibleProperty || s.Visible) && s.KeywordList.Values.Contains(k)
                                                              select s)
                         }).ToDictionary(x => x.Keyword, x => x.Description);
    }


    /// <summary>
    /// PageIndex is shifted by one for display, e.g. indices 0 and 2 give "1,3", which is passed to
    /// the "PageNumbers" resource format. Invariant culture keeps the digits independent of the
    /// user's locale.
    /// </summary>
    private string GetPagesTooltip(IEnumerable<Page> pages)
    {
      return ResourceHelper.Format<Report>("PageNumbers", string.Join(",", from p in pages
                                                                           select (p.PageIndex + 1).ToString(CultureInfo.InvariantCulture)));
    }


    private void SortNameGroupCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // The list is rebuilt because sort order is applied only while populating.
      this.UpdateNameOrGroupListBox();
    }


    /// <summary>
    /// Rebuilds the list for the newly selected mode, then collects the tags of its checked items
    /// and writes them. Writing through SetVisibleNameGroupFilterItems clears the filter of the
    /// other mode.
    /// </summary>
    private void FilterByRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      this.UpdateNameOrGroupListBox();

      var names = new List<string>(this._NameOrGroupListView.CheckedItems.Count);
      foreach (ListViewItem item in this._NameOrGroupListView.CheckedItems)
      {
        names.Add((string)item.Tag);
      }

      this.SetVisibleNameGroupFilterItems(names.ToArray(), this._AllNameOrGroupCheckBox.CheckState == CheckState.Checked);
    }


    /// <summary>
    /// Shared by all four radio buttons, so it runs for both the button losing and the one gaining
    /// the check. Each run rebuilds the selector from the current control states.
    /// </summary>
    private void NoMeasDataFilterRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      this.SetMeasuredDataPageFilterItems();
    }


    private void WarningLastMeasCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.SetMeasuredDataPageFilterItems();
    }


    private void ErrorLastMeasCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.SetMeasuredDataPageFilterItems();
    }


    /// <summary>
    /// The first checked radio button decides, and the last-measurement box picks the variant.
    /// Example: warning radio plus its box ticked gives PagesWithWarningsLastMeasurement. With no
    /// radio button checked the selector stays as it was.
    /// </summary>
    private void SetMeasuredDataPageFilterItems()
    {
      if (this._NoMeasDataFilterRadioButton.Checked)
      {
        this._PageFilter.PageSelector = null;
      }
      else if (this._MeasDataPagesRadioButton.Checked)
      {
        this._PageFilter.PageSelector = MeasuredDataPageSelector.PagesWithMeasData;
      }
      else if (this._WarningDataPagesRadioButton.Checked)
      {
        this._PageFilter.PageSelector = this._WarningLastMeasCheckBox.Checked ? MeasuredDataPageSelector.PagesWithWarningsLastMeasurement : MeasuredDataPageSelector.PagesWithWarnings;
      }
      else if (this._ErrorDataPagesRadioButton.Checked)
      {
        this._PageFilter.PageSelector = this._ErrorLastMeasCheckBox.Checked ? MeasuredDataPageSelector.PagesWithErrorsLastMeasurement : MeasuredDataPageSelector.PagesWithErrors;
      }

      this._WarningLastMeasCheckBox.Enabled = this._WarningDataPagesRadioButton.Checked;
      this._ErrorLastMeasCheckBox.Enabled = this._ErrorDataPagesRadioButton.Checked;
    }


    /// <summary>
    /// Lists every page description, checked when it is in AdditionalPages. Unlike the name list it
    /// ignores the sort box and the name/group mode.
    /// </summary>
    private void UpdateAdditionalPagesListBox()
    {
      this._AdditionalPagesListView.BeginUpdate();

      this._AdditionalPagesListView.ItemCheck -= this.AdditionalPagesListBox_ItemCheck;

      this._AdditionalPagesListView.Items.Clear();
      foreach (var g in this.GetPageDescriptions().ToArray())
      {
        var listViewItem = new ListViewItem(g.DisplayName);
        listViewItem.Tag = g.Name;
        listViewItem.Checked = this._PageFilter.AdditionalPages.Contains(g.Name);
        listViewItem.ToolTipText = g.Tooltip;
        this._AdditionalPagesListView.Items.Add(listViewItem);
      }

      this._AdditionalPagesListView.ItemCheck += this.AdditionalPagesListBox_ItemCheck;

      this._AdditionalPagesListView.EndUpdate();
    }


    /// <summary>
    /// e.NewValue is the pending state, since ItemCheck fires before the item changes.
    /// </summary>
    private void AdditionalPagesListBox_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      // Works on a copy and assigns the whole set back, so the filter receives a new collection
      // and not an edited version of its own.
      var newNames = new HashSet<string>(this._PageFilter.AdditionalPages);

      if (e.NewValue == CheckState.Checked)
      {
        newNames.Add((string)this._AdditionalPagesListView.Items[e.Index].Tag);
      }
      else
      {
        newNames.Remove((string)this._AdditionalPagesListView.Items[e.Index].Tag);
      }

      this._PageFilter.AdditionalPages = newNames;
    }
  }
}

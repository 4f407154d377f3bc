/*
 * Lets the user pick categories from the values of attribute CategoryAttributeKey. The values are
 * gathered from the model's descendants of mRootPart and shown in a context menu in place of the
 * combo box's own list. The text becomes a Like condition. The Model and RootPart setters and the
 * model events call UpdateCategories, which refills mCategories. Opening the drop-down or pressing
 * Down builds the menu from mCategories, filtered by any wildcards in the text. Clicking an entry
 * rewrites the text as a "; "-joined list and raises CategoryChanged. Two flags guard against
 * re-entry: one between refreshes and CategoryChanged, one between CategoryChanged handlers and
 * model events.
 */
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls
{
    public class CategoryComboBox : UserControl
    {
        /// <summary>
        /// Key whose definition goes into the built condition; AttributesChanged refreshes the list
        /// only when this key is among the changed keys.
        /// </summary>
        private const ushort CategoryAttributeKey = 2342;

        private AbstractInspectionPlanModel mModel;
        private ComboBox CategoryEditBox;
        private ContextMenuStrip CategoryDropDownContextMenu;
        private IContainer components;
        private UIAutomationToolStripMenuItem _NoItemsBarItem;
        /// <summary>
        /// Categories found below mRootPart. It starts empty so the Enabled checks and menu
        /// building work before any model is set.
        /// </summary>
        private string[] mCategories = new string[0];
        /// <summary>
        /// Cleared while CategoryChanged handlers run, so model events those handlers trigger do
        /// not refresh the list in the middle of the change.
        /// </summary>
        private bool mModelEventsEnabled = true;
        /// <summary>
        /// Cleared during UpdateCategories so a refresh never raises CategoryChanged.
        /// </summary>
        private bool mEventEnabled = true;
        /// <summary>
        /// Part whose descendants supply the categories; it defaults to the root.
        /// </summary>
        private PathInformation mRootPart = PathInformation.Root;
        #region Constructor 

        public CategoryComboBox()
        {
            InitializeComponent();
        }

        #endregion //Constructor

        #region Public members

        /// <summary>
        /// Occurs when the category selection has changed.
        /// </summary>
        public event EventHandler CategoryChanged;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public AbstractInspectionPlanModel Model
        {
            get
            {
                return mModel;
            }
            set
            {
                // The old model's handlers are removed before the new model's are added, so
                // handlers are never attached twice. Because the previous text may not fit the new
                // model, the refresh clears it.
                if (value != Model)
                {
                    if (mModel != null)
                    {
                        mModel.Changed -= Model_Changed;
                        mModel.ItemsChanged -= Model_ItemsChanged;
                        mModel.ItemsFetched -= Model_ItemsChanged;
                        mModel.AttributesChanged -= Model_AttributesChanged;
                    }
                    mModel = value;
                    if (mModel != null)
                    {
                        mModel.Changed += Model_Changed;
                        mModel.ItemsChanged += Model_ItemsChanged;
                        mModel.ItemsFetched += Model_ItemsChanged;
                        mModel.AttributesChanged += Model_AttributesChanged;
                    }

                    UpdateCategories(true);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public PathInformation RootPart
        {
            get
            {
                return mRootPart;
            }
            set
            {
                // A characteristic path is replaced by its parent part path, so categories come
                // from the part that contains it. Null passes through unchanged. A new root keeps
                // the current text.
                var rootPart = value != null && value.Type == InspectionPlanEntity.Characteristic ? value.ParentPartPath : value;
                if (mRootPart != rootPart)
                {
                    mRootPart = rootPart;
                    UpdateCategories(false);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public AttributeConditionDescription Condition
        {
            get
            {
                return BuildCondition(true);
            }
            set
            {
                if (value != Condition)
                {
                    // TextChanged is detached while the text is set, so assigning a condition from
                    // code does not raise CategoryChanged.
                    CategoryEditBox.TextChanged -= CategoryEditBox_TextChanged;

                    if (value != null && value.Definition != null)
                    {
                        CategoryEditBox.Text = value.ValueToString(null);
                    }
                    else
                    {
                        CategoryEditBox.Text = "";
                    }
                    // The box stays enabled while it has text even when no categories exist, so
                    // the user can still clear it.
                    CategoryEditBox.Enabled = mCategories.Length > 0 || !string.IsNullOrEmpty(CategoryEditBox.Text);
                    CategoryEditBox.TextChanged += CategoryEditBox_TextChanged;
                }
            }
        }

        /// <summary>
        /// Returns null when the model is missing or not connected, or has no configuration. With
        /// emptyConditionAsNull false, empty text still gives a Like condition whose value is the
        /// empty string. The raw text is used as the value without checking it against mCategories.
        /// </summary>
        private AttributeConditionDescription BuildCondition(bool emptyConditionAsNull)
        {
            AbstractInspectionPlanModel model = Model;
            if (emptyConditionAsNull && string.IsNullOrEmpty(CategoryEditBox.Text))
            {
                return null;
            }
            if (model != null && model.IsConnected)
            {
                Configuration configuration = model.Configuration;
                if (configuration != null)
                {
                    return new AttributeConditionDescription()
                    {
                        Definition = configuration.GetDefinition(CategoryAttributeKey),
                        Operation = Operation.Like,
                        Value = CategoryEditBox.Text
                    };
                }
            }
            return null;
        }
        #endregion //Public members

        #region Event handlers

        private void Model_Changed(object sender, EventArgs e)
        {
            if (mModelEventsEnabled)
            {
                UpdateCategories(true);
            }
        }

        private void Model_ItemsChanged(object sender, PathEventArgs e)
        {
            if (mModelEventsEnabled)
            {
                UpdateCategories(false);
            }
        }
       
        private void Model_AttributesChanged(object sender, AttributeEventArgs e)
        {
            if (mModelEventsEnabled && e.Keys.Contains(CategoryAttributeKey))
                {
                    UpdateCategories(false);
                }
        }

        /// <summary>
        /// Rebuilds the menu on every opening. Handlers on the old items are removed first, because
        /// Clear alone leaves them attached. Nothing opens when no condition can be built.
        /// </summary>
        private void CategoryButton_Clicked(object sender, EventArgs e)
        {
            AttributeConditionDescription condition = BuildCondition(false);

            if (condition != null && CategoryEditBox.Enabled)
            {
                foreach (ToolStripItem item in CategoryDropDownContextMenu.Items)
                {
                    if (item is ToolStripMenuItem && ((ToolStripMenuItem)item).HasDropDownItems)
                    {
                        ((ToolStripMenuItem)item).DropDown.Closing -= Popup_Closing;
                    }
                    if (item is CategoryToolStripMenuItem)
                    {
                        ((CategoryToolStripMenuItem)item).Click -= CategoryEntry_Clicked;
                    }
                }
                CategoryDropDownContextMenu.Items.Clear();
                // The box is disabled and a wait cursor is shown while the menu is built; the
                // finally block restores both even if GetConditionValues throws.
                CategoryEditBox.Enabled = false;
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    string[] values = condition.GetConditionValues();

                    // A set, so a category matched by several values is listed once.
                    HashSet<string> filteredCategories = new HashSet<string>();

                    // Filtering happens only when the text contains '*'. In that case a value with
                    // '*' is matched as a wildcard pattern, and a value without it must equal a
                    // category apart from letter case. Text without '*' lists every category.
                    if (CategoryEditBox.Text.Contains("*"))
                    {
                        foreach (string value in values)
                        {
                            if (value.Contains("*"))
                            {
                                Regex regex = RegExTools.WildcardToRegex(value, true);
                                foreach (string category in mCategories)
                                {
                                    if (regex.IsMatch(category))
                                    {
                                        filteredCategories.Add(category);
                                    }
                                }
                            }
                            else
                            {
                                string lowerCaseValue = value.ToLowerInvariant();
                                foreach (string category in mCategories)
                                {
                                    if (category.ToLowerInvariant().Equals(lowerCaseValue))
                                    {
                                        filteredCategories.Add(category);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        filteredCategories.UnionWith(mCategories);
                    }

                    int count = 0;
                    ToolStripItemCollection itemsToAdd = CategoryDropDownContextMenu.Items;
                    foreach (string category in filteredCategories)
                    {
                        // Each level holds at most 20 entries. At every 20th entry a "..." submenu
                        // and a separator are inserted at the top of the current level, and later
                        // entries go into that submenu. With 45 categories, entries 1–20 sit in
                        // the main menu, 21–40 in the first submenu, and 41–45 in a submenu nested
                        // inside it.
                        if (count != 0 && count % 20 == 0)
                        {
                            UIAutomationToolStripMenuItem submenuItem = new UIAutomationToolStripMenuItem("...");
                            // Keeps the submenu open after an item click, so several categories
                            // can be toggled in one go.
                            submenuItem.DropDown.Closing += Popup_Closing;
                            itemsToAdd.Insert(0, submenuItem);
                            itemsToAdd.Insert(1, new ToolStripSeparator());
                            itemsToAdd = submenuItem.DropDownItems;
                        }
                        count++;
                        CategoryToolStripMenuItem categoryItem = new CategoryToolStripMenuItem(category, new EventHandler(CategoryEntry_Clicked));
                        categoryItem.CheckOnClick = true;
                        // An entry starts checked only if its text equals one of the current
                        // values exactly, including letter case.
                        categoryItem.Checked = values.Contains(category);
                        itemsToAdd.Add(categoryItem);
                    }
                    // When nothing matched, a placeholder item is shown so the menu is not empty.
                    if (CategoryDropDownContextMenu.Items.Count == 0)
                    {
                        CategoryDropDownContextMenu.Items.Add(_NoItemsBarItem);
                    }
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                    CategoryEditBox.Enabled = true;
                }
                // The menu is at least as wide as the edit box and opens directly below it.
                CategoryDropDownContextMenu.MinimumSize = new Size(CategoryEditBox.Width, 1);
                CategoryDropDownContextMenu.Show(CategoryEditBox, CategoryEditBox.ClientRectangle.Left, CategoryEditBox.ClientRectangle.Height);
                CategoryEditBox.Enabled = true;
            }
        }

        /// <summary>
        /// CheckOnClick has already toggled Checked when Click fires, so Checked is the entry's new
        /// state. The text is rebuilt from the current values plus or minus the clicked entry.
        /// Values that are not known categories, wildcards included, are dropped. Example:
        /// categories {A, B}, text "A; X", and B is checked; the values become A, X, B and the text
        /// becomes "A; B".
        /// </summary>
        private void CategoryEntry_Clicked(object sender, EventArgs e)
        {
            UIAutomationToolStripMenuItem categoryItem = (UIAutomationToolStripMenuItem)sender;
            var builder = new System.Text.StringBuilder();
            AttributeConditionDescription condition = BuildCondition(false);
            if (condition != null)
            {
                List<string> values = new List<string>();
                try
                {
                    // if condition cannot be parsed, this method fails. In this case, we still just want to filter on the new value
                    values = condition.GetConditionValues().ToList();
                }
                catch { }
                
                if (categoryItem.Checked)
                {
                    values.Add(categoryItem.Text);
                }
                else
                {
                    values.Remove(categoryItem.Text);
                }

                foreach (string value in values)
                {
                    if (mCategories.Contains(value))
                    {
                        if (builder.Length > 0)
                        {
                            builder.Append("; ");
                        }
                        builder.Append(value);
                    }
                }
                
                // The text is set with TextChanged detached, and CategoryChanged is then raised
                // once explicitly.
                CategoryEditBox.TextChanged -= CategoryEditBox_TextChanged;
                CategoryEditBox.Text = builder.ToString();
                CategoryEditBox.TextChanged += CategoryEditBox_TextChanged;
                OnCategoryChanged();
            }
        }
        
        private void Popup_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // Only closing caused by an item click is cancelled. Clicking outside or pressing
            // Escape still closes the menu, so several entries can be toggled before it closes.
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Ensure that keyboard events are received by the dropdown list
        /// so the user can increment/decrement selection
        /// </summary>
        private void DropDown_Opened(object sender, EventArgs e)
        {
            Control control = sender as Control;
            if (control != null)
            {
                control.Focus();
            }
        }

        private void OnCategoryChanged()
        {
            if (mEventEnabled && CategoryChanged != null)
            {
                // Model events caused by the handlers are ignored until they return. The flag is
                // not restored if a handler throws.
                mModelEventsEnabled = false;
                CategoryChanged(this, EventArgs.Empty);
                mModelEventsEnabled = true;
            }
        }

        private void CategoryEditBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Down opens the category menu just as the drop-down button does. It is marked handled
            // so the combo box does not change its own selection.
            if (e.KeyCode == Keys.Down)
            {
                CategoryButton_Clicked(this, EventArgs.Empty);
                e.Handled = true;
            }
        }

        void CategoryEditBox_TextChanged(object sender, EventArgs e)
        {
            OnCategoryChanged();
        }

        #endregion //Event handlers

        #region Private helpers

        private void UpdateCategories(bool clearValue)
        {
            // Model events may arrive on another thread. In that case the update is posted to the
            // UI thread with BeginInvoke and runs later, not before this call returns.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<bool>(UpdateCategories), clearValue);
                return;
            }

            mEventEnabled = false;
            // Categories are read from the filtered, ordered descendants of mRootPart; without a
            // model the list is empty.
            mCategories = Model != null
                ? QdbDataProviderHelper.FindAvailableCategories(Model.EnumerateDescendants(mRootPart, EnumerationMode.ReturnFilteredOrdered, false, false))
                : new string[0];
            if (clearValue)
            {
                CategoryEditBox.TextChanged -= CategoryEditBox_TextChanged;
                CategoryEditBox.Text = "";
                CategoryEditBox.TextChanged += CategoryEditBox_TextChanged;
            }
            CategoryEditBox.Enabled = mCategories.Length > 0 || !string.IsNullOrEmpty(CategoryEditBox.Text);
            mEventEnabled = true;
        }

        #endregion //Private helpers

        #region Component Designer generated code

        /// <summary>
        /// DropDownHeight and DropDownWidth of 1 keep the combo box's own list out of sight. Its
        /// DropDown event opens the context menu instead.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CategoryComboBox));
            CategoryEditBox = new ComboBox();
            CategoryDropDownContextMenu = new ContextMenuStrip(components);
            _NoItemsBarItem = new UIAutomationToolStripMenuItem();
            this.SuspendLayout();
            // 
            // _CategoryEditBox
            // 
            resources.ApplyResources(CategoryEditBox, "_CategoryEditBox");
            CategoryEditBox.Name = "_CategoryEditBox";
            CategoryEditBox.DropDownStyle = ComboBoxStyle.DropDown;
            CategoryEditBox.DropDown += CategoryButton_Clicked;
            CategoryEditBox.DropDownHeight = 1;
            CategoryEditBox.DropDownWidth = 1;
            CategoryEditBox.TextChanged += CategoryEditBox_TextChanged;
            CategoryEditBox.KeyDown += CategoryEditBox_KeyDown;
            // 
            // _CategoryDropDownContextMenu
            // 
            CategoryDropDownContextMenu.Name = "_CategoryDropDownContextMenu";
            CategoryDropDownContextMenu.TopLevel = true;
            resources.ApplyResources(CategoryDropDownContextMenu, "_CategoryDropDownContextMenu");
            CategoryDropDownContextMenu.Closing += Popup_Closing;
            CategoryDropDownContextMenu.Opened += DropDown_Opened;
            // 
            // _NoItemsBarItem
            // 
            _NoItemsBarItem.Name = "_NoItemsBarItem";
            resources.ApplyResources(_NoItemsBarItem, "_NoItemsBarItem");
            // 
            // CategoryComboBox
            // 
            this.Controls.Add(CategoryEditBox);
            this.Name = "CategoryComboBox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// This class exists only to allow overriding the behaviour
    /// of the Space key while a category menu is open
    /// </summary>
    public class CategoryToolStripMenuItem : UIAutomationToolStripMenuItem
    {
        /// <summary>
        /// Passes no image; the click handler is attached by the base constructor.
        /// </summary>
        public CategoryToolStripMenuItem(string text, EventHandler onClick)
            : base(text, (Image)null, onClick)
        { }

        /// <summary>
        /// Space performs a click, which toggles the check through CheckOnClick, and consumes the
        /// key. Other keys keep their default handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            if (Enabled && keyData == Keys.Space)
            {
                PerformClick();
                return true;
            }
            else
            {
                return base.ProcessCmdKey(ref m, keyData);
            }
        }
    }
}

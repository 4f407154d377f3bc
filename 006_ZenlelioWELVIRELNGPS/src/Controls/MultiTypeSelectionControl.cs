/*
 * Lets the user pick one multi-characteristic type for a group of elements and, for the page-based
 * type, the page it refers to. Setting Elements subscribes to each element's Changed event, and
 * Element_Changed copies the elements' shared type into the combo box and refreshes the page
 * button through UpdateUI. A user choice in the combo box or the page menu clones each element's
 * DataBinding through the cloning handler, edits the clone, and hands all clones at once to the
 * change handler. Initialize must run before the user changes anything, because both handlers stay
 * null until then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using DataBinding=Zenlelio.WELVIREL.NGPS.Data.DataBinding.DataBinding;
namespace Zenlelio.WELVIREL.NGPS.Controls
{
    public class MultiTypeSelectionControl : UserControl
    {
        private Element.Element[] _Elements;
        public Element.Element[] Elements
        {
            get
            {
                return this._Elements;
            }
            set
            {
                // Unhooks the old elements before hooking the new ones, so a replaced element no
                // longer refreshes this control.
                if (this._Elements != null)
                {
                    foreach (Element.Element elem in this._Elements)
                    {
                        elem.Changed -= this.Element_Changed;
                    }
                }
                this._Elements = value;
                if (this._Elements != null)
                {
                    foreach (Element.Element elem in this._Elements)
                    {
                        elem.Changed += this.Element_Changed;
                    }
                }
                // Forces an immediate sync with the new elements. With a null value,
                // Element_Changed does nothing.
                this.Element_Changed(this, new PropertyChangedEventArgs("DataBinding"));
            }
        }

        private void Element_Changed(object sender, PropertyChangedEventArgs e)
        {
            // Element events may arrive on another thread, so the handler re-runs itself on the UI
            // thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler<PropertyChangedEventArgs>(this.Element_Changed), sender, e);
                return;
            }
            if (this._Elements != null)
            {
                if (e.PropertyName == "DataBinding")
                {
                    // Detached while SelectedValue is set from code, so this sync is not mistaken
                    // for a user choice that would write bindings back.
                    this._MultiTypeComboBox.SelectedIndexChanged -= this.MultiTypeComboBox_SelectedIndexChanged;
                    // When all elements share one type, that type is shown. Mixed types, for
                    // example SelectedOnly and AllDirectSubCharacteristics, clear the selection.
                    MultiCharacteristicType[] multiTypes = this._Elements.Select(elem=>elem.DataBinding.MultiType).Distinct().ToArray();
                    if (multiTypes.Length == 1)
                    {
                        this._MultiTypeComboBox.SelectedValue = multiTypes[0];
                    }
                    else { this._MultiTypeComboBox.SelectedValue = null; }
                    this._MultiTypeComboBox.SelectedIndexChanged += this.MultiTypeComboBox_SelectedIndexChanged;
                    this.UpdateUI();
                }
            }
        }

        public MultiTypeSelectionControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both handlers are set once in Initialize; the change handler receives the new binding
        /// for each element in a single call.
        /// </summary>
        private Action<Dictionary<Element.Element, DataBinding>> _ChangeDataBindingHandler;
        private Func<DataBinding,DataBinding> _DataBindingCloningHandler;

        /// <summary>
        /// Owns the ImageList and ToolTip, which are created with it, so Dispose releases them.
        /// </summary>
        private IContainer components;
        private ImageComboBox _MultiTypeComboBox;
        private System.Windows.Forms.ImageList _ImageList;
        private System.Windows.Forms.Button _SelectPageButton;
        private System.Windows.Forms.ToolTip _Tooltip;

        /// <summary>
        /// Fills the combo box and stores the two handlers, throwing ArgumentNullException if
        /// either is null. Calling it twice would add the items again.
        /// </summary>
        public void Initialize(bool designMode, Action<Dictionary<Element.Element, DataBinding>> changeDataBindingHandler, Func<DataBinding,DataBinding> dataBindingCloningHandler)
        {
            this._ChangeDataBindingHandler = changeDataBindingHandler ?? throw new ArgumentNullException("changeDataBindingHandler");
            this._DataBindingCloningHandler = dataBindingCloningHandler ?? throw new ArgumentNullException(nameof(dataBindingCloningHandler));
            // The integer in each tuple is passed as the item's third argument. Its values 0 to 6
            // match the positions of the images keyed in _ImageList.
            var converter = new LocalizableEnumConverter(typeof(MultiCharacteristicType));
            var multiTypes = new List<Tuple<int, MultiCharacteristicType>>();
            multiTypes.Add(new Tuple<int, MultiCharacteristicType>(0, MultiCharacteristicType.SelectedOnly));
            multiTypes.Add(new Tuple<int, MultiCharacteristicType>(2, MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics));
            multiTypes.Add(new Tuple<int, MultiCharacteristicType>(4, MultiCharacteristicType.AllCharacteristicsButLeavesOnly));
            multiTypes.Add(new Tuple<int, MultiCharacteristicType>(3, MultiCharacteristicType.AllDirectSubCharacteristics));
            // AllDependentCharacteristics is offered only when PiWebFeatureSwitch.IsValidCmm
            // returns false.
            if (!Zenlelio.WELVIREL.Globals.Features.PiWebFeatureSwitch.IsValidCmm())
            {
                multiTypes.Add(new Tuple<int, MultiCharacteristicType>(6, MultiCharacteristicType.AllDependentCharacteristics));
            }
            // The page-based and measurement-selection types are listed only in design mode.
            if (designMode)
            {
                multiTypes.Add(new Tuple<int, MultiCharacteristicType>(1, MultiCharacteristicType.AllCharacteristicsOnPage));
                multiTypes.Add(new Tuple<int, MultiCharacteristicType>(5, MultiCharacteristicType.AllCharacteristicsWithCommonMeasurementSelection));
            }
            foreach (var multiType in multiTypes)
            {
                this._MultiTypeComboBox.Items.Add(new ImageComboBoxItem(converter.ConvertToString(multiType.Item2), multiType.Item2, multiType.Item1));
            }
        }

        /// <summary>
        /// Callers reach this only with non-null _Elements. The button shows only for
        /// AllCharacteristicsOnPage.
        /// </summary>
        private void UpdateUI()
        {
            this._SelectPageButton.Visible = this._MultiTypeComboBox.SelectedValue != null && (MultiCharacteristicType)this._MultiTypeComboBox.SelectedValue == MultiCharacteristicType.AllCharacteristicsOnPage;
            PageID?[] referencedPages = this._Elements.Select(elem=>elem.DataBinding.ReferencedPage).Distinct().ToArray();
            // The button is enabled only if every element references the same page, counting "no
            // page" as one value, and the first element sits on a page.
            if (this._SelectPageButton.Visible && this._Elements.Length > 0 && this._Elements[0].Page != null && referencedPages.Length == 1)
            {
                this._SelectPageButton.Enabled = true;
                // A null ReferencedPage means the element's own page, so the first element's page
                // is used.
                Page referencedPage = referencedPages[0].HasValue ? this._Elements[0].Page.Report.Pages[referencedPages[0].Value] : null;

                if (referencedPage is null)
                {
                    referencedPage = this._Elements[0].Page;
                }

                string pageLinkDescription;
                var page = referencedPage;
                if (!string.IsNullOrWhiteSpace(page.GetLocalizedPageDescription()))
                {
                    // Pages are numbered from one in the text, so PageIndex 0 appears as page 1.
                    pageLinkDescription = ResourceHelper.Format<PageNavigationHyperRefAction>("NavigateToNamedPage", page.PageIndex + 1, page.GetLocalizedPageDescription());
                }
                else
                {
                    pageLinkDescription = ResourceHelper.Format<PageNavigationHyperRefAction>("NavigateToPage", page.PageIndex + 1);
                }

                this._Tooltip.SetToolTip(this._SelectPageButton, pageLinkDescription);
                return;
            }

            // Disabled or hidden buttons get an empty tooltip, so no stale page name remains.
            this._SelectPageButton.Enabled = false;
            this._Tooltip.SetToolTip(this._SelectPageButton, "");
        }

        private void MultiTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null SelectedValue, as set for mixed types, writes nothing.
            if (this._Elements != null && this._MultiTypeComboBox.SelectedValue != null)
            {
                this.UpdateUI();

                var newDataBindings = new Dictionary<Element.Element, DataBinding>();
                foreach (Element.Element elem in this._Elements)
                {
                    // Elements whose clone comes back null are left out of the dictionary and keep
                    // their binding. An element listed twice would make Add throw.
                    var dataBinding = this._DataBindingCloningHandler(elem.DataBinding);
                    if (dataBinding != null)
                    {
                        dataBinding.MultiType = (MultiCharacteristicType)this._MultiTypeComboBox.SelectedValue;
                        // Types that take no data name also drop the generic flag and all checked
                        // data names.
                        if (!MultiCharacteristicTypeHelper.WantsDataName(dataBinding.MultiType))
                        {
                            dataBinding.IsGeneric = false;
                            dataBinding.SetCheckedDataNames(new DataName[]{}, false);
                        }
                        newDataBindings.Add(elem, dataBinding);
                    }
                }

                this.ChangeDataBinding(newDataBindings);
            }
        }

        /// <summary>
        /// Builds a new page menu on each click, based only on the first element's binding and
        /// report.
        /// </summary>
        private void SelectPageButton_Click(object sender, EventArgs e)
        {

            this._SelectPageButton.ContextMenuStrip = null;

            var referenceElement = this._Elements?.FirstOrDefault();
            if (referenceElement?.Page != null)
            {
                PageID? previouslySelectedPage = referenceElement.DataBinding.ReferencedPage;
                    
                var menuStrip = new ContextMenuStrip();
                // This entry has no Tag, so picking it sets ReferencedPage to null. It is checked
                // when nothing is referenced yet.
                menuStrip.Items.Add(new ToolStripMenuItem(ResourceHelper.Get<MultiTypeSelectionControl>("CurrentPage"), null, this.SelectPage){ Checked = !previouslySelectedPage.HasValue });
                menuStrip.Items.Add(new ToolStripSeparator());
                    
                    
                foreach (Page page in referenceElement.Page.Report.Pages)
                {
                    string pageLinkDescription;
                    if (!string.IsNullOrWhiteSpace(page.GetLocalizedPageDescription()))
                    {
                        pageLinkDescription = ResourceHelper.Format<PageNavigationHyperRefAction>("NavigateToNamedPage", page.PageIndex + 1, page.GetLocalizedPageDescription());
                    }
                    else
                    {
                        pageLinkDescription = ResourceHelper.Format<PageNavigationHyperRefAction>("NavigateToPage", page.PageIndex + 1);
                    }

                    // Each page item carries its PageID in Tag and is checked when it matches the
                    // current reference.
                    menuStrip.Items.Add(new ToolStripMenuItem(pageLinkDescription, null, this.SelectPage){ Tag = page.ID, Checked = page.ID == previouslySelectedPage });
                }
                this._SelectPageButton.ContextMenuStrip = menuStrip;
                // Opens the menu right below the button, at its bottom left corner.
                this._SelectPageButton.ContextMenuStrip.Show(this._SelectPageButton, new Point(0, this._SelectPageButton.Height));
            }
        }

        /// <summary>
        /// Shared by all page menu items and reads the chosen page from the sender's Tag. Unlike a
        /// type change, it keeps the checked data names and clears only the generic flag.
        /// </summary>
        private void SelectPage(object sender, EventArgs e)
        {
            var newDataBindings = new Dictionary<Element.Element, DataBinding>();
            foreach (Element.Element elem in this._Elements)
            {
                var dataBinding = this._DataBindingCloningHandler(elem.DataBinding);
                if (dataBinding != null)
                {
                    dataBinding.MultiType = (MultiCharacteristicType)this._MultiTypeComboBox.SelectedValue;
                    dataBinding.ReferencedPage = (PageID?)((ToolStripItem)sender).Tag;
                    if (!MultiCharacteristicTypeHelper.WantsDataName(dataBinding.MultiType) && dataBinding.IsGeneric)
                    {
                        dataBinding.IsGeneric = false;
                    }
                    newDataBindings.Add(elem, dataBinding);
                }
            }
            this.ChangeDataBinding(newDataBindings);
        }

        /// <summary>
        /// The only path through which this control changes bindings.
        /// </summary>
        private void ChangeDataBinding(Dictionary<Element.Element, DataBinding> newDataBindings)
        {
            this._ChangeDataBindingHandler(newDataBindings);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo box fills the control, while the button sits in an auto-sized panel docked to
        /// the right. The combo box is a drop-down list, so users can only pick listed items.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiTypeSelectionControl));
            this._SelectPageButton = new System.Windows.Forms.Button();
            this._MultiTypeComboBox = new ImageComboBox();
            this._ImageList = new System.Windows.Forms.ImageList(this.components);
            this._Tooltip = new System.Windows.Forms.ToolTip(this.components);
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.Controls.Add(this._SelectPageButton);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Right;
            flowLayoutPanel1.Location = new System.Drawing.Point(281, 0);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(36, 26);
            flowLayoutPanel1.TabIndex = 2;
            // 
            // _SelectPageButton
            // 
            this._SelectPageButton.Location = new System.Drawing.Point(3, 0);
            this._SelectPageButton.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this._SelectPageButton.Name = "_SelectPageButton";
            this._SelectPageButton.Size = new System.Drawing.Size(33, 22);
            this._SelectPageButton.TabIndex = 1;
            this._SelectPageButton.Text = "...";
            this._SelectPageButton.UseVisualStyleBackColor = true;
            this._SelectPageButton.Click += new System.EventHandler(this.SelectPageButton_Click);
            // 
            // _MultiTypeComboBox
            // 
            this._MultiTypeComboBox.AutoSize = false;
            this._MultiTypeComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._MultiTypeComboBox.ImageList = this._ImageList;
            this._MultiTypeComboBox.Location = new System.Drawing.Point(0, 0);
            this._MultiTypeComboBox.Name = "_MultiTypeComboBox";
            this._MultiTypeComboBox.Size = new System.Drawing.Size(281, 26);
            this._MultiTypeComboBox.TabIndex = 0;
            this._MultiTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._MultiTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.MultiTypeComboBox_SelectedIndexChanged);
            // 
            // _ImageList
            // 
            this._ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ImageList.ImageStream")));
            this._ImageList.TransparentColor = System.Drawing.Color.Transparent;
            this._ImageList.Images.SetKeyName(0, "Multitype_Char.png");
            this._ImageList.Images.SetKeyName(1, "MultiType_Page.png");
            this._ImageList.Images.SetKeyName(2, "MultiType_Part_All_Char.png");
            this._ImageList.Images.SetKeyName(3, "MultiType_Part_Direct_Char.png");
            this._ImageList.Images.SetKeyName(4, "MultiType_Part_Leaf_Char.png");
            this._ImageList.Images.SetKeyName(5, "MultiType_MeasurementSelection.png");
            this._ImageList.Images.SetKeyName(6, "auto_sum.png");
            // 
            // MultiTypeSelectionControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._MultiTypeComboBox);
            this.Controls.Add(flowLayoutPanel1);
            this.Name = "MultiTypeSelectionControl";
            this.Size = new System.Drawing.Size(317, 26);
            flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Builds a context menu for label elements that lists system variables by category and
 * subcategory, shows sample preview values, and writes the chosen variable's expression into the
 * selected labels. Either EditObjectsChanged fills the menu's own variable submenu from the edited
 * label, or CreateItems fills a caller's item from a dummy element bound to data nodes. Variable
 * lists are built lazily when a submenu becomes visible, using the element held in
 * _SampleValuePreviewElement. Further actions add a proposal submenu for the current variable's
 * category, description labels placed beside each label, and an expression editor dialog.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Controls;
using System;
using System.Windows.Controls;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Globals;
using System.ComponentModel.Design;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using System.Runtime.Serialization;
using SET = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using SD = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics;
using AST = Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.PiWeb.Serialization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels;
using Zenlelio.WELVIREL.NGPS.SystemVariables.Views;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    public class SystemVariablePopupMenu : PopupMenu
    {
        /// <summary>
        /// Throws ArgumentNullException for any missing dependency. Only _VariableBarItem goes into
        /// MenuItems here. The editor item reaches the menu through BuildPopupMenu with
        /// withAdditionalItems set. The proposal item is added only when it has entries.
        /// </summary>
        public SystemVariablePopupMenu(PiWeb.Common.Components.IInstanceResolver instanceResolver, SD.SystemVariables.ISystemVarCollection systemVarCollection, IInspectionPlanService inspectionPlanService)
        {
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
            _SystemVarCollection = systemVarCollection ?? throw new ArgumentNullException(nameof(systemVarCollection));
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            Name = ResourceHelper.Get<SystemVariablePopupMenu>("LabelPopupMenu.Menu.Text");
            _VariableBarItem = new MenuItem() { Header = ResourceHelper.Get<SystemVariablePopupMenu>("_VariableBarItem.Text"), Icon = ImageHelper.GetIcon(Icons16.tag) };
            System.Windows.Automation.AutomationProperties.SetAutomationId(_VariableBarItem, "_VariableBarItem");
            _VariableDescriptionBarItem = new MenuItem() { Header = ResourceHelper.Get<SystemVariablePopupMenu>("_VariableDescriptionBarItem.Text") };
            System.Windows.Automation.AutomationProperties.SetAutomationId(_VariableDescriptionBarItem, "_VariableDescriptionBarItem");
            _VariableDescriptionBarItem.Click += VariableDescriptionBarItem_Click;
            // This initial separator and description item last only until EditObjectsChanged
            // clears the submenu; BuildPopupMenu then adds them back after the categories.
            _VariableBarItem.Items.Add(new Separator());
            _VariableBarItem.Items.Add(_VariableDescriptionBarItem);
            _EditorToolStripMenuItem = new MenuItem() { Header = ResourceHelper.Get<SystemVariablePopupMenu>("_EditorToolStripMenuItem.Text") };
            System.Windows.Automation.AutomationProperties.SetAutomationId(_EditorToolStripMenuItem, "_EditorToolStripMenuItem");
            _EditorToolStripMenuItem.Click += EditorToolStripMenuItem_Click;
            MenuItems.Add(_VariableBarItem);
            _ProposedVariableBarItem = new MenuItem() { Header = ResourceHelper.Get<SystemVariablePopupMenu>("_ProposedVariableBarItem.Text") };
            System.Windows.Automation.AutomationProperties.SetAutomationId(_ProposedVariableBarItem, "_ProposedVariableBarItem");
        }

        /// <summary>
        /// Hard cast, so an edit object that is not a LabelElement throws InvalidCastException; a
        /// null EditObject yields null.
        /// </summary>
        protected LabelElement Label => (LabelElement)EditObject;
        protected LabelElement[] Labels
        {
            // Returns a new typed copy on each call; Array.Copy throws if any edit object is not a
            // LabelElement.
            get { LabelElement[] rv = new LabelElement[EditObjects.Length]; Array.Copy(EditObjects, rv, EditObjects.Length); return rv; }
        }

        private readonly PiWeb.Common.Components.IInstanceResolver _InstanceResolver;
        private readonly SD.SystemVariables.ISystemVarCollection _SystemVarCollection;
        private readonly IInspectionPlanService _InspectionPlanService;

        private readonly MenuItem _VariableBarItem, _ProposedVariableBarItem, _EditorToolStripMenuItem, _VariableDescriptionBarItem;
        /// <summary>
        /// Element whose data feeds the preview values. CreateItems sets it to a dummy element and
        /// EditObjectsChanged sets it to the edited label.
        /// </summary>
        private Element _SampleValuePreviewElement;
        /// <summary>
        /// Once set by CreateItems it is never cleared, so every later variable click on this
        /// instance goes to it instead of editing labels.
        /// </summary>
        private EventHandler _VariableClickHandler;

        /// <summary>
        /// Binds a dummy element to the given nodes so previews reflect those nodes' data. It fills
        /// parentItem with category items only, without the description and editor items.
        /// </summary>
        public void CreateItems(MenuItem parentItem, Page page, IDataTag[] nodes, EventHandler variableClickHandler)
        {
            var sampleVarEl = new SystemVarUserDataDummyElement(page);
            sampleVarEl.ChangeDataBinding(_InspectionPlanService, _InstanceResolver, nodes);
            _SampleValuePreviewElement = sampleVarEl;
            _VariableClickHandler = variableClickHandler;
            BuildPopupMenu(parentItem);
        }

        /// <summary>
        /// Appends category items to parentItem; with withAdditionalItems it also appends a
        /// separator, the description item and the editor item, in that order.
        /// </summary>
        private void BuildPopupMenu(MenuItem parentItem, bool withAdditionalItems = false)
        {
            AddCategoriesToPopupMenu(parentItem);

            if (withAdditionalItems)
            {
                parentItem.Items.Add(new Separator());
                parentItem.Items.Add(_VariableDescriptionBarItem);
                parentItem.Items.Add(_EditorToolStripMenuItem);
            }
        }

        /// <summary>
        /// Groups non-internal variables by category, each group holding the subcategories of its
        /// variables, including nulls and duplicates, ordered by category. With no category it
        /// covers all variables. With both arguments it keeps only variables whose category and
        /// subcategory keys match. A category without a subcategory yields an empty sequence.
        /// </summary>
        private IEnumerable<IGrouping<SD.SystemVariables.SystemVarCategory, SD.SystemVariables.SystemVarCategory>> GetCategories(SD.SystemVariables.SystemVarCategory category = null, SD.SystemVariables.SystemVarCategory subCategory = null)
        {
            IEnumerable<IGrouping<SD.SystemVariables.SystemVarCategory, SD.SystemVariables.SystemVarCategory>> categories = null;

            if (category == null)
            {
                categories = this._SystemVarCollection.Where(v => !v.Internal)
                    .GroupBy(v => v.Category, v => v.SubCategory)
                    .OrderBy(v => v.Key);
            }
            else if (subCategory != null)
            {
                // A variable with a null subcategory gives null on the left, so it never matches a
                // subcategory key that is not null.
                categories = this._SystemVarCollection.Where(v => !v.Internal && v.Category.Key == category.Key && v.SubCategory?.Key == subCategory.Key)
                    .GroupBy(v => v.Category, v => v.SubCategory)
                    .OrderBy(v => v.Key);
            }

            return categories ?? Enumerable.Empty<IGrouping<SD.SystemVariables.SystemVarCategory, SD.SystemVariables.SystemVarCategory>>();
        }

        /// <summary>
        /// A category with more than one distinct subcategory becomes a nested item; otherwise it
        /// becomes a single item whose variables load on first display. For subcategories {null, A,
        /// B}, the category item gets children A and B, each filled when shown. A separator
        /// follows, then the variables that have no subcategory, which are added directly.
        /// </summary>
        private void AddCategoriesToPopupMenu(MenuItem parentItem)
        {
            foreach (var group in this.GetCategories())
            {
                SD.SystemVariables.SystemVarCategory[] subCategories = group
                    .Distinct()
                    .OrderBy(v => v)
                    .ToArray();

                // A null subcategory counts toward this length, so {null, A} also produces the
                // nested layout.
                if (subCategories.Length > 1)
                {
                    MenuItem categoryMenuItem = new MenuItem() { Header = group.Key.Name };
                    System.Windows.Automation.AutomationProperties.SetAutomationId(categoryMenuItem, group.Key.Key);
                    parentItem.Items.Add(categoryMenuItem);
                    bool showDefaultCategory = false;

                    for (int i = 0; i < subCategories.Length; ++i)
                    {
                        if (subCategories[i] != null)
                        {
                            // The tag carries the (category, subcategory) pair that
                            // BuildSystemVarDropDown reads back to filter variables.
                            MenuItem subCategoryMenuItem = new MenuItem() { Header = subCategories[i].Name, Tag = Tuple.Create(group.Key, subCategories[i]) };
                            subCategoryMenuItem.IsVisibleChanged += this.BuildSystemVarDropDown;
                            System.Windows.Automation.AutomationProperties.SetAutomationId(subCategoryMenuItem, subCategories[i].Key);
                            categoryMenuItem.Items.Add(subCategoryMenuItem);
                        }
                        else
                        {
                            showDefaultCategory = true;
                        }
                    }

                    if (showDefaultCategory)
                    {
                        categoryMenuItem.Items.Add(new Separator());
                        // A null subcategory in the tag makes BuildSystemVarDropDown pick the
                        // variables that have no subcategory.
                        categoryMenuItem.Tag = Tuple.Create(group.Key, (SD.SystemVariables.SystemVarCategory)null);
                        // Filled at once with clearItems false so the subcategory children added
                        // above are kept.
                        this.BuildSystemVarDropDown(categoryMenuItem, false);
                    }
                }
                else
                {
                    // The tag's subcategory is null, so the lazy build lists only variables of
                    // this category whose subcategory equals null.
                    MenuItem systemVarMenuItem = new MenuItem() { Header = group.Key.Name, Tag = Tuple.Create(group.Key, (SD.SystemVariables.SystemVarCategory)null) };
                    System.Windows.Automation.AutomationProperties.SetAutomationId(systemVarMenuItem, group.Key.Key);
                    systemVarMenuItem.IsVisibleChanged += this.BuildSystemVarDropDown;
                    parentItem.Items.Add(systemVarMenuItem);
                }
            }
        }

        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // Both the proposal submenu and the variable submenu are reset, and the proposal
            // submenu is taken out of MenuItems until it is rebuilt.
            _VariableBarItem.Items.Clear();
            _ProposedVariableBarItem.Items.Clear();
            MenuItems.Remove(_ProposedVariableBarItem);
            // The menu is rebuilt only for a label attached to a report. Otherwise the variable
            // submenu stays empty and no proposals appear.
            if (Label?.Page?.Report != null)
            {
                // Previews now come from the edited label's own data rather than from a dummy
                // element built by CreateItems.
                _SampleValuePreviewElement = Label;
                BuildPopupMenu(_VariableBarItem, true);
                BuildProposedVariablePopupMenu();
            }
        }

        /// <summary>
        /// Parses the label's primary variable and finds its top-level system variable. It then
        /// lists every variable sharing that variable's category and subcategory in the proposal
        /// item, with separators between subcategory blocks. With no variable found, it falls back
        /// to categories built from literal keys. Any exception is swallowed, so the rest of the
        /// menu still works without proposals.
        /// </summary>
        private void BuildProposedVariablePopupMenu()
        {
            try
            {
                // If parsing yields nothing, the method returns early and the proposal item stays
                // out of MenuItems.
                AST.CommonAcceptingNode func = SystemExpressionEngine.ThreadInstance.Parse(Label.PrimaryVariable, true);
                if (func == null) return;

                SD.SystemVariables.SystemVar var = SystemExpressionEngine.ExtractTopLevelSystemVariable(func, Label.SystemVariables);
                SD.SystemVariables.SystemVarCategory category = var != null ? var.Category : new SD.SystemVariables.SystemVarCategory("DataProvider", "", 0);
                SD.SystemVariables.SystemVarCategory subCategory = var != null ? var.SubCategory : new SD.SystemVariables.SystemVarCategory("Measurement", "", 0);
                // When the found variable has no subcategory, GetCategories returns an empty
                // sequence and no proposal item is shown.
                IEnumerable<IGrouping<SD.SystemVariables.SystemVarCategory, SD.SystemVariables.SystemVarCategory>> categories = this.GetCategories(category, subCategory);
                bool showDefaultCategory = true;

                foreach (var group in categories)
                {
                    foreach (var subCategory2 in group.Distinct().OrderBy(v => v).ToArray())
                    {
                        // The flag suppresses the separator before the first block, so separators
                        // appear only between blocks.
                        if (showDefaultCategory)
                        {
                            showDefaultCategory = false;
                        }
                        else
                        {
                            _ProposedVariableBarItem.Items.Add(new Separator());
                        }

                        // The tag is overwritten on each pass and holds the last pair afterwards.
                        // The item has no visibility handler, so it is never rebuilt lazily.
                        _ProposedVariableBarItem.Tag = Tuple.Create(group.Key, subCategory2);
                        // clearItems false makes each pass append to the entries of earlier
                        // passes.
                        BuildSystemVarDropDown(_ProposedVariableBarItem, false);
                    }
                }

                if (!_ProposedVariableBarItem.Items.IsEmpty)
                {
                    MenuItems.Add(_ProposedVariableBarItem);
                }
            }
            catch
            {
                // Just continue. Error display in best case.
            }
        }

        /// <summary>
        /// Acts only when the item becomes visible, and clears it first, so each opening reflects
        /// the current preview element.
        /// </summary>
        void BuildSystemVarDropDown(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue) BuildSystemVarDropDown((MenuItem)sender, true);
        }

        /// <summary>
        /// Reads the category pair from parent.Tag and collects matching variables that are neither
        /// internal nor legacy. A definition that has sample variables is replaced by those
        /// samples; any other definition appears itself. Entries are grouped by order attribute and
        /// sorted by display text within each group. They are then added with preview values,
        /// separated per group, and long groups overflow into "..." submenus.
        /// </summary>
        void BuildSystemVarDropDown(MenuItem parent, bool clearItems)
        {

            if (parent != null)
            {
                var category = ((Tuple<SD.SystemVariables.SystemVarCategory, SD.SystemVariables.SystemVarCategory>)parent.Tag).Item1;
                var subCategory = ((Tuple<SD.SystemVariables.SystemVarCategory, SD.SystemVariables.SystemVarCategory>)parent.Tag).Item2;
                var systemVars = new List<Tuple<object, string, SD.SystemVariables.SystemVarOrderAttribute>>();

                // One user-data wrapper serves all sample checks in this pass.
                var instance = new PiWebSystemVarUserData(_SampleValuePreviewElement);

                foreach (var systemVarDefinition in _SystemVarCollection.DefaultVariables.Where(v => Equals(v.Category, category) && Equals(v.SubCategory, subCategory) && !v.Internal && !v.IsLegacySystemVar))
                {
                    if (systemVarDefinition.HasSampleSystemVariables(instance))
                    {
                        SD.SystemVariables.SystemVarSampleValue[] sampleSystemVariables = null;

                        try
                        {
                            // If creation throws, the array stays null and is treated as empty, so
                            // the definition contributes no entries.
                            sampleSystemVariables = systemVarDefinition.CreateSampleSystemVariables(instance, -1);

                        }
                        catch // lgtm[cs/empty-catch-block]
                        {
                        }

                        foreach (var sampleSystemVariable in sampleSystemVariables ?? Array.Empty<SD.SystemVariables.SystemVarSampleValue>())
                        {
                            // The display text falls back from VariableDescription to Description.
                            systemVars.Add(Tuple.Create((object)sampleSystemVariable, sampleSystemVariable.VariableDescription ?? sampleSystemVariable.Description, sampleSystemVariable.CategoryGroup));
                        }
                    }
                    else
                        systemVars.Add(Tuple.Create((object)systemVarDefinition, systemVarDefinition.Title, systemVarDefinition.CategoryGroup));
                }

                if (clearItems) parent.Items.Clear();

                var items = new List<Control>(20);
                // Entries without an order attribute are grouped under the Default attribute;
                // groups follow the attribute's ordering.
                foreach (var groupedSystemVar in systemVars.GroupBy(t => t.Item3 ?? SD.SystemVariables.SystemVarOrderAttribute.Default).OrderBy(k => k.Key).ToArray())
                {
                    var systemVarsOfCategory = groupedSystemVar.OrderBy(v => v.Item2, StringLogicalComparer.Default).ToArray();
                    foreach (var systemVar in systemVarsOfCategory)
                    {
                        // Example: a single group of 40 entries. Entries 1 to 26 collect in items.
                        // At entry 27 the count of 26 exceeds 25, so a "..." item is added to
                        // parent first and the 26 pending items follow it. The remaining 14
                        // entries then go into "...". Later groups also land in the "..." item,
                        // because parent has been replaced.
                        if (items.Count > 25 && systemVarsOfCategory.Length > 35)
                        {
                            MenuItem restItem = new MenuItem() { Header = "..." };
                            parent.Items.Add(restItem);
                            items.ForEach(i => parent.Items.Add(i));
                            items.Clear();
                            parent = restItem;
                        }

                        string systemVarName = null, previewValue = null;

                        if (_SampleValuePreviewElement != null)
                        {
                            switch (systemVar.Item1)
                            {
                                case string customSysVar:
                                    systemVarName = customSysVar;
                                    previewValue = _SystemVarCollection.GetSampleValue(customSysVar, new PiWebSystemVarUserData(_SampleValuePreviewElement));
                                    break;

                                case SD.SystemVariables.SystemVar dummySysVar:
                                    {
                                        systemVarName = dummySysVar.Name;
                                        // A preview is computed only when the definition yields no
                                        // sample variables or the attempt throws. When it yields
                                        // samples, the entry stays without a preview.
                                        bool skipEvaluation = true;
                                        try
                                        {
                                            skipEvaluation = dummySysVar.CreateSampleSystemVariables(instance, -1).Length == 0;
                                        }
                                        catch // lgtm[cs/empty-catch-block]
                                        {
                                            // let's go the default behaviour trying to calculate test value
                                        }
                                        if (!skipEvaluation)
                                            break;

                                        previewValue = _SystemVarCollection.GetSampleValue(dummySysVar, new PiWebSystemVarUserData(_SampleValuePreviewElement));
                                        break;
                                    }

                                // Sample entries already carry their expression text and preview,
                                // so nothing is evaluated here.
                                case SD.SystemVariables.SystemVarSampleValue sysVar:
                                    systemVarName = sysVar.Text;
                                    previewValue = sysVar.PreviewValue;
                                    break;
                            }
                        }

                        // For a preview "12.5" and the title "Value", the tooltip is "Value", two
                        // line breaks and "12.5", and the gesture text is "[12.5]". Longer
                        // previews are passed through Truncate with 30.
                        var systemVarMenuItem = new MenuItem()
                        {
                            Header = systemVar.Item2,
                            ToolTip = string.IsNullOrEmpty(previewValue) ? systemVar.Item2 : systemVar.Item2 + "\n\n" + previewValue,
                            InputGestureText = string.IsNullOrEmpty(previewValue) ? "" : "[" + previewValue.Truncate(30) + "]",
                            Tag = systemVar.Item1
                        };

                        // No automation ID is set when no preview element exists, since the name
                        // then stays null.
                        if (!string.IsNullOrEmpty(systemVarName))
                            System.Windows.Automation.AutomationProperties.SetAutomationId(systemVarMenuItem, systemVarName);
                        systemVarMenuItem.Click += this.ConnectVariable_Click;
                        items.Add(systemVarMenuItem);
                    }

                    // Each group ends with a separator; the last one is removed below so the list
                    // does not end on a separator.
                    items.Add(new Separator());
                }

                if (items.Count > 0)
                {
                    items.RemoveAt(items.Count - 1);
                    items.ForEach(i => parent.Items.Add(i));
                }
            }
        }

        /// <summary>
        /// With a delegated handler the click is passed on unchanged. Otherwise the expression is
        /// taken from the item's tag and written to every edited label inside pre and post undo
        /// notifications. A sample gives its Text, a definition gives its generated call and a
        /// string gives itself. An unknown tag leaves the labels unchanged but still sends both
        /// notifications. The event is marked handled either way.
        /// </summary>
        void ConnectVariable_Click(object sender, RoutedEventArgs e)
        {
            if (_VariableClickHandler != null)
            {
                _VariableClickHandler.Invoke(sender, e);
            }
            else
            {
                NotifyPreAction(_VariableBarItem.Header as string, UndoRedoHint.SingleElements);

                object tag = ((MenuItem)sender).Tag;

                string expression = null;

                switch (tag)
                {
                    case SD.SystemVariables.SystemVarSampleValue customSysVar:
                        expression = customSysVar.Text;
                        break;

                    case SD.SystemVariables.SystemVar dummySysVar:
                        expression = SystemExpressionEngine.GenerateCall(dummySysVar);
                        break;

                    case string expressionSet:
                        expression = expressionSet;
                        break;
                }

                if (expression != null)
                {
                    // Each edit object is cast to LabelElement, so any other element type throws
                    // here.
                    foreach (Element element in this.EditObjects)
                    {
                        ((LabelElement)element).Text = expression;
                    }
                }

                NotifyPostAction(_VariableBarItem.Header as string, true);
            }

            e.Handled = true;
        }

        /// <summary>
        /// For each selected label bound to a system variable, it adds a clone with a new link ID.
        /// The clone's text is an expression that shows the variable's description, and the clone
        /// is placed one label width to the left in the same parent container. Labels without a
        /// variable are skipped.
        /// </summary>
        private void VariableDescriptionBarItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_VariableDescriptionBarItem.Header as string, UndoRedoHint.ParentContainer);

            foreach (LabelElement label in this.Labels)
            {
                var systemVar = SystemVarHelper.GetVariable(label);
                if (systemVar == null) continue;

                var clonedLabel = InMemorySnapshot.Clone(label, _InstanceResolver);
                clonedLabel.MakeUniqueLinkID();

                switch (systemVar.Name)
                {
                    case "Qdb.EditableMeasurement.Measurement":
                    case "Qdb.EditableMeasurement.Value":
                    case "Qdb.ReferenceMeasurement.Measurement":
                    case "Qdb.ReferenceMeasurement.Value":
                    case "Qdb.Part":
                    case "Qdb.Measurement":
                    case "Qdb.MeasurementValue":
                    case "Qdb.Characteristic":
                    case "Qdb.SearchCriteriaAttribute":
                        // Takes the description from the first argument as an attribute key. When
                        // no variable or no arguments are found, a null key is used instead.
                        if (SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariableWithArguments(label.PrimaryVariable, label.Page.Report.SystemInformation, false, out _, out var arguments) != null && arguments.Length > 0)
                        {
                            // Convert.ToUInt16 throws for argument values outside 0 to 65535, and
                            // nothing here catches it.
                            clonedLabel.Text = "${Localization.AttributeKey.Description(" + Convert.ToUInt16(arguments[0]).ToString(CultureInfo.InvariantCulture) + ")}";

                            // every attribute variable can have an additional subtype
                            // but, the type has be EnumAttributeSubType
                            if (arguments.Length <= 2 || !(arguments[2] is int) ||
                                systemVar.Name != "Qdb.Part" && systemVar.Name != "Qdb.Characteristic" &&
                                systemVar.Name != "Qdb.Measurement" && systemVar.Name != "Qdb.MeasurementValue" &&
                                systemVar.Name != "Qdb.EditableMeasurement.Measurement" && systemVar.Name != "Qdb.EditableMeasurement.Value")
                                break;

                            // Example: arguments (4, x, 7) for "Qdb.Part" give the text
                            // "${Localization.AttributeKey.Description(4)} -
                            // ${Localization.AttributeKey.Description(7)}".
                            clonedLabel.Text = clonedLabel.Text + " - ${Localization.AttributeKey.Description(" + Convert.ToUInt16(arguments[2]).ToString(CultureInfo.InvariantCulture) + ")}";

                            // attention: the last missing case is SearchCriteriaAttribute and it`s unknown how to get and to set AttributeSubType for given searchCriteriaAttribute
                            // therefore - assuming we have a searchCriteriaAttribute .. skip this and leave this fix to the user

                        }
                        else
                        {
                            clonedLabel.Text = "${Localization.AttributeKey.Description(null)}";
                        }
                        break;

                    default:
                        // Example: a variable named "Page.Number" gives the text
                        // "${Localization.Variable.Description(\"Page.Number\")}".
                        clonedLabel.Text = "${Localization.Variable.Description(\"" + systemVar.Name + "\")}";
                        break;
                }

                // The width is treated as millimetres. A label 40 wide at x = 100 gets its clone
                // at x = 60.
                var bounds = label.GetBounds(BoundsReference.Parent);
                clonedLabel.Transform.Location -= new UnitPoint(bounds.Width, 0, PageUnit.Mm);
                // The clone is added to the label's own container, matching the ParentContainer
                // undo hint sent before the loop.
                label.ParentContainer.Children.Add(clonedLabel);
            }

            NotifyPostAction(_VariableDescriptionBarItem.Header as string, true);

            e.Handled = true;
        }

        /// <summary>
        /// Opens the expression editor modally, seeded with the label's text and with format
        /// information from the current culture and the label's formatter. Only when the dialog
        /// returns true is the edited expression written to every edited label, wrapped in undo
        /// notifications. A cancelled dialog, or a label without a report, changes nothing.
        /// </summary>
        private void EditorToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.Label?.Page?.Report != null)
            {
                var formats = new SET.FormatInformations(CultureInfo.CurrentCulture, this.Label.Formatter);
                var viewModel = new SystemVariableExpressionViewModel(this.Label, new PiWebSystemVarUserData(this.Label), formats);

                viewModel.Expression = this.Label.Text;
                var window = new SystemVariableExpressionWindow { DataContext = viewModel };
                bool success = window.ShowDialogInterop(this.OwnerForm) == true;

                if (success)
                {
                    this.NotifyPreAction(this._EditorToolStripMenuItem.Header as string, UndoRedoHint.SingleElements);

                    foreach (Element element in this.EditObjects)
                    {
                        ((LabelElement)element).Text = viewModel.Expression;
                    }

                    this.NotifyPostAction(this._EditorToolStripMenuItem.Header as string, true);
                }
            }

            e.Handled = true;
        }
    }
}

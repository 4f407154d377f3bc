/*
 * Builds the group context menu for the current selection. Fixed items create a group, put each
 * element in its own group, or release a group. The static constructor invokes a
 * RegisterPopupCreationHandler method on each scanned Group type, and the handlers held in
 * CreationHandler add items that create or convert to other group types. Each time the edited
 * objects change, EditObjectsChanged recomputes which fixed items are enabled or visible and
 * rebuilds the handler items. Every action wraps its change between NotifyPreAction and
 * NotifyPostAction, passing the affected element IDs before and after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    /// <summary>
    /// Represents a popup menu for designing a variety of group elements.
    /// </summary>
    public class GroupPopupMenu : PopupMenu
    {
        #region Fields

        /// <summary>The element resolver.</summary>
        private readonly IElementResolver _ElementResolver;

        /// <summary>The group creation handler dictionary.</summary>
        public static Dictionary<Type, GroupCreationHandler> CreationHandler = new Dictionary<Type, GroupCreationHandler>();

        /// <summary>
        /// Unmark group menu item.
        /// </summary>
        private MenuItem _ReleaseGroupBarItem;

        /// <summary>
        /// Mark group menu item.
        /// </summary>
        private MenuItem _CreateGroupBarItem;

        /// <summary>
        /// Mark each element with group menu item.
        /// </summary>
        private MenuItem _CreateSingleGroupsBarItem;

        /// <summary>
        /// First divider.
        /// </summary>
        private Separator _Separator1;

        /// <summary>
        /// Second divider.
        /// </summary>
        private Separator _Separator2;

        /// <summary>
        /// Third divider.
        /// </summary>
        private Separator _Separator3;

        /// <summary>
        /// Items built from CreationHandler for the current selection; they are kept here so
        /// EditObjectsChanged can remove them from MenuItems before rebuilding.
        /// </summary>
        private List<MenuItem> _CreationHandlerItems = new List<MenuItem>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes static members of the <see cref="GroupPopupMenu" /> class.
        /// </summary>
        static GroupPopupMenu()
        {
            // scan for element creation handler
            var scanner = new ElementScanner(false);
            // This runs once, before the class is first used, so the registration calls happen
            // before any menu instance reads CreationHandler.
            var elementsWithCreationHandler = scanner.Scan();
            foreach (var type in elementsWithCreationHandler)
            {
                // Only Group subtypes are considered. A type without a non-public static
                // RegisterPopupCreationHandler is skipped, and the method is invoked with no
                // instance and no arguments.
                if (typeof(Group).IsAssignableFrom(type))
                {
                    var method = type.GetMethod("RegisterPopupCreationHandler", BindingFlags.NonPublic | BindingFlags.Static);
                    if (method != null)
                        method.Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupPopupMenu" /> class.
        /// </summary>
        public GroupPopupMenu(IElementResolver elementResolver)
        {
            // The resolver is required because creation and switch handlers receive it when they
            // build a group.
            _ElementResolver = elementResolver ?? throw new ArgumentNullException("elementResolver");
            
            this.Name = ResourceHelper.Get<GroupPopupMenu>("GroupPopupMenu.Menu.Text");

            this._ReleaseGroupBarItem = new MenuItem
            {
                Header = ResourceHelper.Get<GroupPopupMenu>("_ReleaseGroupBarItem.Text"),
                Icon = ImageHelper.GetIcon(Icons16.objects_ungroup)
            };
            AutomationProperties.SetAutomationId(this._ReleaseGroupBarItem, "_ReleaseGroupBarItem");
            this._ReleaseGroupBarItem.InputGestureText = ResourceHelper.Get<GroupPopupMenu>("ShortCut_UnGroup");
            this._ReleaseGroupBarItem.Command = new RelayCommand(this.ExecuteReleaseGroup);
            // Ctrl+Shift+G triggers the release action through the same RelayCommand the menu item
            // uses.
            this._ReleaseGroupBarItem.InputBindings.Add(new KeyBinding(this._ReleaseGroupBarItem.Command, new KeyGesture(Key.G, ModifierKeys.Control | ModifierKeys.Shift)));

            // Create Group In Place
            this._CreateGroupBarItem = new MenuItem
            {
                Header = ResourceHelper.Get<GroupPopupMenu>("_CreateGroupBarItem.Text"),
                Icon = ImageHelper.GetIcon(Icons16.objects_group),
            };
            AutomationProperties.SetAutomationId(this._CreateGroupBarItem, "_CreateGroupBarItem");
            this._CreateGroupBarItem.InputGestureText = ResourceHelper.Get<GroupPopupMenu>("ShortCut_Group");
            this._CreateGroupBarItem.Command = new RelayCommand(this.ExecuteCreateGroup);
            // Ctrl+G triggers group creation. The create and release items run through commands,
            // while the other items use Click handlers.
            this._CreateGroupBarItem.InputBindings.Add(new KeyBinding(this._CreateGroupBarItem.Command, new KeyGesture(Key.G, ModifierKeys.Control)));
            
            this._CreateSingleGroupsBarItem = new MenuItem
            {
                Header = ResourceHelper.Get<GroupPopupMenu>("_CreateSingleGroupsBarItem.Text"),
            };
            AutomationProperties.SetAutomationId(this._CreateSingleGroupsBarItem, "_CreateSingleGroupsBarItem");
            this._CreateSingleGroupsBarItem.Click += this.CreateSingleGroupsBarItem_Click;
            
            this._Separator1 = new Separator();
            this._Separator2 = new Separator();
            this._Separator3 = new Separator();
            
            // The order matters: handler items are inserted by index just after _Separator1 (index
            // 2), so they land between _Separator1 and _Separator2, and change-to items are
            // appended after _Separator3.
            this.MenuItems.Add(this._CreateGroupBarItem);
            this.MenuItems.Add(this._CreateSingleGroupsBarItem);
            this.MenuItems.Add(this._Separator1);
            this.MenuItems.Add(this._Separator2);
            this.MenuItems.Add(this._ReleaseGroupBarItem);
            this.MenuItems.Add(this._Separator3);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Recomputes the menu in three steps: enabling of the release and create items, visibility
        /// from deletability, then a rebuild of the handler items.
        /// </summary>
        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // Enabling is updated only when there is a primary edit object; otherwise the previous
            // IsEnabled values remain.
            if (this.EditObject != null)
            {
                // Update release button

                _ReleaseGroupBarItem.IsEnabled = false;
                // Release is enabled first if any selected element is a Group that has no parent
                // group of its own.
                foreach (Element elem in EditObjects)
                {
                    if (elem is Group && elem.GetParentGroup(false) == null)
                    {
                        _ReleaseGroupBarItem.IsEnabled = true;
                        break;
                    }
                }

                // also enable the button if there is exactly one parent group
                // that only contains our element
                if (_ReleaseGroupBarItem.IsEnabled == false)
                {
                    // Otherwise release is enabled only when every selected element sits in a
                    // parent group and all share the same one, compared by reference. Example: two
                    // children of group G give a count of 1 and enable it; a child of G plus a
                    // top-level element clears the set, giving 0.
                    HashSet<Group> parentGroups = new HashSet<Group>(new ReferenceEqualityComparer<Group>());
                    foreach (Element elem in EditObjects)
                    {
                        Group parentGroup = elem.GetParentGroup(false);
                        if (parentGroup != null)
                            parentGroups.Add(parentGroup);
                        else
                        {
                            parentGroups.Clear();
                            break;
                        }
                    }

                    _ReleaseGroupBarItem.IsEnabled = parentGroups.Count == 1;
                }

                // Update create button
                _CreateGroupBarItem.IsEnabled =
                    !(EditObject is PagePart) &&
                    AllSameParent(EditObjects) &&
                    EditObject.GetParentGroup(false) == null &&
                    (!(EditObject is Group) || EditObjects.Length > 1); // no grouping of single group elements
                
                // The create item, set just above, requires no PagePart as the primary object, a
                // common parent for all elements, no parent group, and more than one element when
                // the primary object is a Group. One group per element additionally needs at least
                // two elements.
                _CreateSingleGroupsBarItem.IsEnabled = _CreateGroupBarItem.IsEnabled && EditObjects.Length > 1;
            }

            // Check for deletable elements
            var hasNoHandler = true;
            // All three fixed items are shown first, then collapsed if any selected element is a
            // PagePart or not deletable. In that case hasNoHandler turns false, which also
            // suppresses the handler items below.
            this._ReleaseGroupBarItem.Visibility = this._CreateSingleGroupsBarItem.Visibility = this._CreateGroupBarItem.Visibility = Visibility.Visible;
            foreach (var elem in this.EditObjects)
            {
                if (elem is PagePart || !IsDeleteable(elem))
                {
                    this._ReleaseGroupBarItem.Visibility = this._CreateSingleGroupsBarItem.Visibility = this._CreateGroupBarItem.Visibility = Visibility.Collapsed;
                    hasNoHandler = false;
                }
            }

            // Previously generated handler items are removed and all separators collapsed, so each
            // selection change starts again from the fixed layout.
            foreach (var itm in _CreationHandlerItems)
                MenuItems.Remove(itm);

            _CreationHandlerItems.Clear();
            _Separator1.Visibility = _Separator2.Visibility = _Separator3.Visibility = Visibility.Collapsed;

            // Handler items are built only when at least one handler is registered and no element
            // collapsed the fixed items; the single & evaluates both operands but yields the same
            // result.
            if (CreationHandler.Count > 0 & hasNoHandler)
            {
                _Separator1.Visibility = Visibility.Visible;

                foreach (var entry in CreationHandler)
                {
                    // A "group as" item appears for each handler whose predicate accepts the whole
                    // selection. It is enabled only when all elements share a parent, and it
                    // carries the handler in Tag for CreationHandlerClick.
                    if (entry.Value.CanExecute(EditObjects))
                    {
                        MenuItem mnu = new MenuItem();
                        mnu.Header = ResourceHelper.Format<Group>("GroupAsText", entry.Value.Description);
                        mnu.Icon = ImageHelper.GetIcon(entry.Value.Icon);
                        mnu.Name = entry.Value.Name;
                        mnu.Tag = entry.Value;
                        mnu.IsEnabled = AllSameParent(EditObjects);
                        mnu.Click += this.CreationHandlerClick;
                        _CreationHandlerItems.Add(mnu);
                        // The insertion index is 2 plus the count after adding. The first item
                        // goes to index 3, right after _Separator1, the second to 4, and so on,
                        // keeping them in dictionary order before _Separator2.
                        this.MenuItems.Insert(2 + _CreationHandlerItems.Count, mnu);
                        _Separator2.Visibility = Visibility.Visible;
                    }
                }

                foreach (var entry in CreationHandler)
                {
                    // A "change to" item appears for each handler that CanChangeGroup accepts.
                    // These items go to the end of the menu after _Separator3 and are always
                    // enabled.
                    if (CanChangeGroup(entry))
                    {
                        MenuItem mnu = new MenuItem();
                        mnu.Header = ResourceHelper.Format<Group>("ChangeToText", entry.Value.Description);
                        mnu.Name = entry.Value.Name;
                        mnu.Tag = entry.Value;
                        mnu.IsEnabled = true;
                        mnu.Click += this.SwitchToHandlerClick;
                        _CreationHandlerItems.Add(mnu);
                        this.MenuItems.Add(mnu);
                        _Separator3.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when every selected element is a Group of a type other than the
        /// handler's key and the handler accepts that group's children. With no selected elements
        /// it returns true.
        /// </summary>
        private bool CanChangeGroup(KeyValuePair<Type, GroupCreationHandler> handler)
        {
            var hasGroup = true;
            foreach (var element in EditObjects)
            {
                // We can change single Groups only
                if (!(element is Group group) || group.GetType() == handler.Key || !handler.Value.CanExecute(group.Children.ToArray()))
                {
                    hasGroup = false;
                    break;
                }
            }
            return hasGroup;
        }

        /// <summary>
        /// Tests if the given element is deleteable.
        /// </summary>
        /// <param name="element">The item whose deletability should be tested.</param>
        /// <returns>
        /// True, if the given element is deleteable. Otherwise, false.
        /// </returns>
        public static bool IsDeleteable(Element element)
        {
            // The attribute lookup includes inherited attributes, and a type without
            // DeletableAttribute counts as deletable.
            var deletableAttribute = Attribute.GetCustomAttribute(element.GetType(), typeof(DeletableAttribute), true) as DeletableAttribute;

            return (deletableAttribute == null) || deletableAttribute.IsDeletable;
        }

        /// <summary>
        /// Test whether all children of editing element has the same parent
        /// </summary>
        /// <param name="elems">The elements.</param>
        /// <returns>True if test succeeded, otherwise false</returns>
        public static bool AllSameParent(Element[] elems)
        {
            // Null or empty arrays give false. Elements without a parent map to ElementID.Empty,
            // so several parentless elements count as sharing a parent, while one parentless
            // element and one with parent P give false.
            var same = (elems != null) && (elems.Length > 0);
            if (same)
            {
                var parentId = (elems[0].Parent != null) ? elems[0].Parent.ID : ElementID.Empty;
                foreach (var elem in elems)
                {
                    var id = (elem.Parent != null) ? elem.Parent.ID : ElementID.Empty;
                    same &= id == parentId;
                    if (!same)
                        break;
                }
            }

            return same;
        }

        /// <summary>
        /// Executes a create command on each selected Element.
        /// </summary>
        private void ExecuteCreateGroup()
        {
            // Nothing happens if any element's page is disposed. The pre-action gets the IDs of
            // the selected elements before grouping, and the post-action gets the new group's ID.
            if (this.EditObjects.All(elem => elem.Page.IsDisposed == false))
            {
                this.NotifyPreAction(this._CreateGroupBarItem.Header as string, UndoRedoHint.ParentContainer, this.EditObjects.Select(elem => elem.ID).ToArray());

                // creates new group
                var group = Group.CreateGroup(true, this.EditObjects);
                this.NotifyPostAction(this._CreateGroupBarItem.Header as string, true, new[] { group.ID });
            }
        }

        /// <summary>
        /// Creates a group of the selected elements with the handler of the clicked menu item.
        /// </summary>
        /// <param name="sender">The object that generated the event.</param>
        /// <param name="e">Data for a routed event.</param>
        private void CreationHandlerClick(object sender, RoutedEventArgs e)
        {
            if (this.EditObjects.All(elem => elem.Page.IsDisposed == false))
            {
                // The action text is taken from the create item's header, the same text plain
                // grouping uses.
                this.NotifyPreAction(this._CreateGroupBarItem.Header as string, UndoRedoHint.ParentContainer, this.EditObjects.Select(elem => elem.ID).ToArray());

                var handler = (GroupCreationHandler)((MenuItem)sender).Tag;

                // creates new group
                var group = handler.ExecuteHandler(_ElementResolver, EditObjects);
                this.NotifyPostAction(this._CreateGroupBarItem.Header as string, true, new[] { group.ID });
                e.Handled = true;
            }
        }

        /// <summary>
        /// Changes the selected groups to the group type of the clicked menu item.
        /// </summary>
        /// <param name="sender">The object that generated the event.</param>
        /// <param name="e">Data for a routed event.</param>
        private void SwitchToHandlerClick(object sender, RoutedEventArgs e)
        {
            // Each selected Group is replaced in place by a group of the clicked handler's type,
            // and elements that are not groups are skipped.
            this.NotifyPreAction(this._CreateGroupBarItem.Header as string, UndoRedoHint.ParentContainer, this.EditObjects.Select(elem => elem.ID).ToArray());
                
            var handler = (GroupCreationHandler)((MenuItem)sender).Tag;

            var affectedLinks = new List<ElementID>();
            foreach (var group in EditObjects.OfType<Group>())
            {
                // creates new group
                var originalPos = group.ParentContainer.Children.IndexOf(group);
                var elements = group.ReleaseGroup(true);
                // If the handler rejects the released children, they stay ungrouped and no ID is
                // recorded for them.
                if (handler.CanExecute(elements))
                {
                    var newGroup = handler.ExecuteHandler(_ElementResolver, elements);
                    // Name, category and data binding are copied, and AssignLinkID receives the
                    // old group's ID, before the new group is moved to the recorded index.
                    newGroup.Name = group.Name;
                    newGroup.Category = group.Category;
                    newGroup.DataBinding = group.DataBinding;

                    newGroup.AssignLinkID(group.ID);
                    newGroup.ParentContainer.Children.Move(newGroup, originalPos);

                    affectedLinks.Add(newGroup.ID);
                }
            }
            NotifyPostAction(this._CreateGroupBarItem.Header as string, true, affectedLinks.ToArray());
            e.Handled = true;
        }

        /// <summary>
        /// Puts each selected element into a group of its own.
        /// </summary>
        /// <param name="sender">The object that generated the event.</param>
        /// <param name="e">Data for a routed event.</param>
        private void CreateSingleGroupsBarItem_Click(object sender, RoutedEventArgs e)
        {
            // Creates one group per selected element, each from a single-element array, and
            // reports all new group IDs in selection order.
            if (this.EditObjects.All(elem => elem.Page.IsDisposed == false))
            {
                this.NotifyPreAction(this._CreateSingleGroupsBarItem.Header as string, UndoRedoHint.ParentContainer, this.EditObjects.Select(elem => elem.ID).ToArray());

                // creates new group
                var groups = this.EditObjects.Select(elem => Group.CreateGroup(true, new[] { elem })).ToArray();
                this.NotifyPostAction(this._CreateSingleGroupsBarItem.Header as string, true, groups.Select(g => g.ID).ToArray());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Executes a ungroup command on each selected Element.
        /// </summary>
        private void ExecuteReleaseGroup()
        {
            // Unlike the other actions, this one also checks for null elements and null pages
            // before proceeding.
            if (this.EditObjects.All(elem => elem != null && elem.Page != null && elem.Page.IsDisposed == false))
            {
                this.NotifyPreAction(this._ReleaseGroupBarItem.Header as string, UndoRedoHint.ParentContainer, this.EditObjects.Select(elem => elem.ID).ToArray());

                // release child elements from group
                var releasedElems = new List<Element>();
                // The first pass releases each selected top-level group and collects its children.
                foreach (var elem in this.EditObjects)
                {
                    if ((elem is Group) && (elem.GetParentGroup(false) == null))
                        releasedElems.AddRange(((Group)elem).ReleaseGroup(true));
                }
                // If nothing was released, this falls back to the rule that enables the item: all
                // selected elements must share exactly one parent group, which is then released.
                // Example: with two children of group G selected, G is released and both children
                // are reported.
                if (releasedElems.Count == 0)
                {
                    HashSet<Group> parentGroups = new HashSet<Group>(new ReferenceEqualityComparer<Group>());
                    foreach (Element elem in EditObjects)
                    {
                        Group parentGroup = elem.GetParentGroup(false);
                        if (parentGroup != null)
                            parentGroups.Add(parentGroup);
                        else
                        {
                            parentGroups.Clear();
                            break;
                        }
                    }

                    if (parentGroups.Count == 1)
                        releasedElems.AddRange(parentGroups.Single().ReleaseGroup(true));
                }

                // The post-action receives the IDs of the released children, not of the removed
                // groups.
                this.NotifyPostAction(this._ReleaseGroupBarItem.Header as string, true, releasedElems.Select(e => e.ID).ToArray());
            }
        }

        #endregion
    }
}

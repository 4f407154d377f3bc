/*
 * Adds a layout submenu to the element popup menu for containers. Layout definition types are
 * scanned once, in the static constructor, and shared by every menu instance. On each selection
 * change the submenu is hidden if any selected container is not layoutable. Otherwise it is
 * rebuilt: the default layout first, then a separator, then the remaining scanned layouts, with a
 * check mark on the layout that all selected containers share. Choosing an entry gives every
 * selected container a new instance of that layout type, between pre- and post-action
 * notifications.
 */
using System;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Controls;

using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    public class ContainerPopupMenu : ElementPopupMenu
    {
        /// <summary>
        /// Filled once per process by the static constructor, so layout types are not rescanned for
        /// each menu.
        /// </summary>
        private static readonly Type[] Layouts;

        private readonly MenuItem _LayoutParentBarItem;

        static ContainerPopupMenu()
        {
            Layouts = new LayoutDefinitionScanner().Scan();
        }

        public ContainerPopupMenu(IInstanceResolver instanceResolver)
            : base(instanceResolver)
        {
            _LayoutParentBarItem = new MenuItem() { Header = ResourceHelper.Get<ContainerPopupMenu>("ContainerPopupMenu.Menu.Text") };
            AutomationProperties.SetAutomationId(_LayoutParentBarItem, nameof(_LayoutParentBarItem));
            MenuItems.Add(_LayoutParentBarItem);
        }

        /// <summary>
        /// A direct cast: a selected object that is not a Container throws, while a null EditObject
        /// yields null.
        /// </summary>
        protected Container ContainerElement => (Container)EditObject;

        /// <summary>
        /// Copies EditObjects into a new Container array on every access. Array.Copy throws if an
        /// element is not a Container.
        /// </summary>
        protected Container[] ContainerElements
        {
            get
            {
                var containerElements = new Container[EditObjects.Length];
                System.Array.Copy(EditObjects, containerElements, EditObjects.Length);
                return containerElements;
            }
        }

        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // With no edit object, the submenu's visibility and items are left as they were.
            if (ContainerElement != null)
            {
                var allLayoutable = true;
                foreach (var containerElement in ContainerElements)
                {
                    // By default only the exact Container type or a PagePart counts as layoutable,
                    // so a Container subclass is not. A LayoutableAttribute on the element's type
                    // overrides this in either direction.
                    var layoutable = containerElement.GetType() == typeof(Container) || containerElement is PagePart;
                    if (AttributeCache<LayoutableAttribute>.Get(containerElement.GetType()) is { } layoutableAttribute)
                    {
                        layoutable = layoutableAttribute.Layoutable;
                    }

                    // The first non-layoutable container collapses the submenu and ends the scan,
                    // because one such element hides the submenu for the whole selection.
                    if (!layoutable)
                    {
                        _LayoutParentBarItem.Visibility = System.Windows.Visibility.Collapsed;
                        allLayoutable = false;
                        break;
                    }
                }

                if (allLayoutable)
                {
                    _LayoutParentBarItem.Visibility = System.Windows.Visibility.Visible;
                    // Clearing first stops entries from piling up when the selection changes
                    // repeatedly.
                    _LayoutParentBarItem.Items.Clear();
                    var commonLayout = GetCommonLayout();
                    // The default layout is always added at the top. The Where filter below skips
                    // it so it does not appear twice if the scanner also returned it.
                    _LayoutParentBarItem.Items.Add(CreateLayoutItem(typeof(DefaultLayoutDefinition), commonLayout));
                    _LayoutParentBarItem.Items.Add(new Separator());
                    foreach (var layout in Layouts.Where(layout => layout != typeof(DefaultLayoutDefinition)))
                    {
                        _LayoutParentBarItem.Items.Add(CreateLayoutItem(layout, commonLayout));
                    }
                }
            }
        }

        private MenuItem CreateLayoutItem(Type type, Type commonLayout)
        {
            // Tag carries the layout Type to SelectLayout_Click. IsChecked is true only for the
            // common layout, so a selection with mixed layouts checks no entry.
            var mi = new MenuItem
            {
                Header = I18NDescriptionAttribute.GetDescription(type),
                Name = type.Name,
                ToolTip = I18NTooltipAttribute.GetTooltip(type),
                Icon = ImageHelper.GetIcon(IconAttribute.GetIconFor(type).IconWpf16),
                Tag = type,
                IsChecked = type.Equals(commonLayout)
            };

            mi.Click += SelectLayout_Click;
            AutomationProperties.SetAutomationId(mi, type.Name);
            return mi;
        }

        private void SelectLayout_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;

            NotifyPreAction(mi.Header as string, UndoRedoHint.SingleElements);

            var layout = (Type)mi.Tag;
            foreach (var containerElement in ContainerElements)
            {
                // Each container gets its own instance from Activator.CreateInstance, which needs
                // a public parameterless constructor on the layout type. No single instance is
                // shared between containers.
                containerElement.LayoutDefinition = (LayoutDefinition)Activator.CreateInstance(layout);
            }

            NotifyPostAction(mi.Header as string, true);

            e.Handled = true;
        }

        /// <summary>
        /// Returns the layout type all selected containers share, counting a null LayoutDefinition
        /// as DefaultLayoutDefinition. It returns null when they differ or nothing is selected. For
        /// example, one container with null and another with a DefaultLayoutDefinition gives
        /// DefaultLayoutDefinition, while null next to some other layout type gives null.
        /// </summary>
        private Type GetCommonLayout()
        {
            Type commonLayout = null;
            if (ContainerElement != null)
            {
                commonLayout = ContainerElement.LayoutDefinition?.GetType() ?? typeof(DefaultLayoutDefinition);
                foreach (var containerElement in ContainerElements)
                {
                    if (containerElement.LayoutDefinition != null && containerElement.LayoutDefinition.GetType() != commonLayout ||
                        containerElement.LayoutDefinition == null && commonLayout != typeof(DefaultLayoutDefinition))
                    {
                        commonLayout = null;
                        break;
                    }
                }
            }
            return commonLayout;
        }
    }
}

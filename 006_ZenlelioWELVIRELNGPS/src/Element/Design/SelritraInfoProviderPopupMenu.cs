/*
 * Shows a context menu with one checkable item that marks an element as the selritra line target.
 * EditObjectsChanged shows the item only for a single ISelritraInfoProvider selection. It enables
 * the item only when the SelritraInfoProvider property qualifies. When the item is checked, the
 * click clears the flag on every other provider on the same page before setting it on the selected
 * one, so only one element on that page keeps it. The undo hint is widened whenever other elements
 * change too.
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    /// <summary>
    /// PopupMenu for <see cref="Mibalines.SelritraInfoProvider"/>.
    /// </summary>
    public class SelritraInfoProviderPopupMenu : PopupMenu
    {
        #region Attributes

        private MenuItem _IsSelritraLineTargetBarItem;

        #endregion Attributes

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SelritraInfoProviderPopupMenu"/> class.
        /// </summary>
        public SelritraInfoProviderPopupMenu()
        {
            Name = ResourceHelper.Get<SelritraInfoProviderPopupMenu>("SelritraInfoProviderPopupMenu.Menu.Text");

            _IsSelritraLineTargetBarItem = new MenuItem { Header = ResourceHelper.Get<SelritraInfoProviderPopupMenu>("_IsSelritraLineTargetBarItem.Text") };
            AutomationProperties.SetAutomationId(_IsSelritraLineTargetBarItem, "_IsSelritraLineTargetBarItem");
            _IsSelritraLineTargetBarItem.Click += IsSelritraLineTargetBarItem_Click;

            MenuItems.Add(_IsSelritraLineTargetBarItem);
        }

        #endregion Construction

        /// <summary>
        /// The item is shown only for a single ISelritraInfoProvider. It is enabled and checkable only
        /// when that provider also supports selritra connection points and has selritra info.
        /// </summary>
        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // Visibility and enabling use different tests, so a provider lacking connection-point
            // support or selritra info shows the item disabled.
            _IsSelritraLineTargetBarItem.Visibility = EditObjects.Length == 1 && EditObjects[0] is ISelritraInfoProvider ? Visibility.Visible : Visibility.Collapsed;
            _IsSelritraLineTargetBarItem.IsEnabled = SelritraInfoProvider != null;
            _IsSelritraLineTargetBarItem.IsChecked = SelritraInfoProvider != null && SelritraInfoProvider.IsSelritraLineTarget;
        }

        /// <summary>
        /// Null unless exactly one edit object is selected and it is an ISelritraInfoProvider that
        /// supports selritra connection points and has selritra info.
        /// </summary>
        private ISelritraInfoProvider SelritraInfoProvider
        {
            get
            {
                // The type check comes before each cast, so the casts cannot fail.
                if (EditObjects.Length != 1 || !(EditObjects[0] is ISelritraInfoProvider) || !((ISelritraInfoProvider)EditObjects[0]).SupportsSelritraConnectionPoints ||
                     !((ISelritraInfoProvider)EditObjects[0]).HasSelritraInfo)
                {
                    return null;
                }
                return (ISelritraInfoProvider)EditObjects[0];
            }
        }

        private void IsSelritraLineTargetBarItem_Click(object sender, RoutedEventArgs e)
        {
            // The check is toggled by hand before anything is applied; it flips even when no
            // qualifying provider exists.
            _IsSelritraLineTargetBarItem.IsChecked = !_IsSelritraLineTargetBarItem.IsChecked;

            if (SelritraInfoProvider != null)
            {
                // Stays empty when unchecking, so only the selected element is changed.
                ISelritraInfoProvider[] oldSelritraLineTargets = new ISelritraInfoProvider[0];
                if (_IsSelritraLineTargetBarItem.IsChecked)
                {
                    // Searches the selected element's page and skips the selected provider by
                    // reference.
                    oldSelritraLineTargets = ElementFinder.FindAll(((Element)SelritraInfoProvider).Page).OfType<ISelritraInfoProvider>().Where(m => !ReferenceEquals(m, SelritraInfoProvider) && m.IsSelritraLineTarget).ToArray();
                }
                // The wider hint is chosen only when other elements will be changed as well.
                NotifyPreAction(_IsSelritraLineTargetBarItem.Header as string, oldSelritraLineTargets.Length > 0 ? UndoRedoHint.SingleElementsAndGlobal : UndoRedoHint.SingleElements);
                foreach (ISelritraInfoProvider provider in oldSelritraLineTargets)
                {
                    provider.IsSelritraLineTarget = false;
                }
                // Set after the others are cleared, so the selected element ends up as the page's
                // only target when checked.
                SelritraInfoProvider.IsSelritraLineTarget = _IsSelritraLineTargetBarItem.IsChecked;
                NotifyPostAction(_IsSelritraLineTargetBarItem.Header as string);
            }

            e.Handled = true;
        }
    }
}

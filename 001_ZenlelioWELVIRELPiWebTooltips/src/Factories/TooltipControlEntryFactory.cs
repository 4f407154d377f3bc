/*
 * Builds a control view model for a TooltipControl entry; any other entry gives null. This is one
 * of the per-type factories that the hierarchic entry factory looks up by the entry's exact
 * runtime type.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
    /// <inheritdoc />
    /// <remarks>
    /// Will create <see cref="TooltipControlViewModel"/> instances.
    /// </remarks>
    public class TooltipControlEntryFactory : ITooltipEntryFactory
    {
        /// <inheritdoc />
        public ITooltipEntryViewModel CreateViewModel(ITooltipEntry tooltipEntry, ITooltipValueFactory valueFactory, IMessenger messenger = null)
        {
            if (tooltipEntry is TooltipControl tooltipControl)
            {
                // Unlike the line, group and table factories, this one ignores valueFactory. Only
                // the entry and the messenger reach the view model.
                return new TooltipControlViewModel(tooltipControl, messenger);
            }
            // Null marks a type mismatch, as in the other entry factories.
            return null;
        }
    }
}

using System;
using System.ComponentModel;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using ISearchCriteriaManager = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria.ISearchCriteriaManager;


namespace Zenlelio.WELVIREL.NGPS.Controls.PageSelection
{
    /// <summary>
    /// Decorator for <see cref="IPageSelectionService" />,
    /// which ensures that <see cref="SelectedLayer" />
    /// really exists on the active page.
    /// </summary>
    public class LayerValidatingpageSelectionService : IPageSelectionService
    {
        private readonly IPageSelectionService _PageSelectionService;
        private readonly ISearchCriteriaManager _SearchCriteriaManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerValidatingpageSelectionService"/> class.
        /// </summary>
        /// <param name="pageSelectionService"> The page selection service to validate.</param>
        /// <param name="searchCriteriaManager"> The search criteria manager.</param>
        /// <exception cref="ArgumentNullException">
        /// pageSelectionService
        /// or
        /// searchCriteriaManager.
        /// </exception>
        public LayerValidatingpageSelectionService(IPageSelectionService pageSelectionService, ISearchCriteriaManager searchCriteriaManager)
        {
            _PageSelectionService = pageSelectionService ?? throw new ArgumentNullException(nameof(pageSelectionService));
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Subscribers are attached to the wrapped service, so its change events reach them
            // directly.
            add => _PageSelectionService.PropertyChanged += value;
            remove => _PageSelectionService.PropertyChanged -= value;
        }

        /// <inheritdoc />
        public Page SelectedPage => _PageSelectionService.SelectedPage;

        /// <inheritdoc />
        /// <exception cref="InvalidOperationException">The ams layer doesn't exist on the active page.</exception>
        public Globals.AmsLayer SelectedLayer
        {
            get => _PageSelectionService.SelectedLayer;
            set
            {
                // A null layer is always passed on, which clears the selection; any other layer
                // must be among those available on the current page, compared by ID.
                if (value != null && _SearchCriteriaManager.GetAvailableAmsLayers(SelectedPage).All(d => d.ID != value.ID))
                {
                    throw new InvalidOperationException("The ams layer doesn't exist on the active page.");
                }

                // The inner service is only changed after validation, so a rejected layer leaves
                // the current selection as it was.
                _PageSelectionService.SelectedLayer = value;
            }
        }
    }
}

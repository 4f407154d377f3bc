/*
 * Edits measurements shown by elements: it creates measurements, sets their attributes, moves the
 * selection among them, and commits or reverts the changes. Update takes a search criteria
 * selector, and changes to the selected measurements are raised through
 * SelectedMeasurementUuidsChanged.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using System;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using Zenlelio.WELVIREL.NGPS.Element;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;

    /// <summary>
    /// Service that provides editing functionalities for measurements.
    /// </summary>
    public interface IEditMeasurementService
    {
        #region Events

        event EventHandler<SearchCriteriaSelectorEventArgs> SelectedMeasurementUuidsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to highlight the current elements.
        /// </summary>
        bool HighlightCurrentMeasurement { get; set; }

        Guid[] SelectedMeasurementUuids { get; }

        bool HasChanges { get; }

        #endregion

        #region Methods

        void Update(SearchCriteriaSelector searchCriteriaSelector);

        bool IsMeasurementInputAllowed(IDataBindingSource element);

        /// <summary>
        /// The flag chooses whether the new measurement is initialized with previous attributes.
        /// </summary>
        void CreateMeasurement(Element element, bool initializeWithPreviousAttributes);

        /// <summary>
        /// The key is nullable, so callers may pass no attribute key.
        /// </summary>
        void SetMeasurementAttribute(Element element, ushort? key, object value);

        void SelectPreviousMeasurement(Element element);

        void SelectNextMeasurement(Element element);

        void SelectFirstMeasurement(Element element);

        void SelectLastMeasurement(Element element);

        /// <summary>
        /// Selects by index; GetSelectedMeasurementIndex reads the current index back for a data
        /// binding source.
        /// </summary>
        void SelectMeasurement(Element element, int measurementIndex);

        int GetSelectedMeasurementIndex(IDataBindingSource dataBindingSource);

        /// <summary>
        /// CommitChanges takes no page, unlike RevertChanges, which takes one.
        /// </summary>
        void CommitChanges();

        void RevertChanges(Page page);

        #endregion
    }
}

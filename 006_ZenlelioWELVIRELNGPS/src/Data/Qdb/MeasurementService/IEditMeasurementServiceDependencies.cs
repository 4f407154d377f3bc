using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    /// <summary>
    /// Provides access to otherwise unreferencable dependencies
    /// </summary>
    public interface IEditMeasurementServiceDependencies
    {
        #region Methods

        /// <summary>
        /// Restores all dependencies to have the default values, used for initializing the default measurement views.
        /// Must result in the same state as when calling <see cref="ISearchCriteriaManager.GetResultingSearchCriteria"/>
        /// </summary>
        /// <param name="pages">The pages.</param>
        void InitializeDefaultMeasurementViewsForPages(params Page[] pages);

        #endregion
    }
}

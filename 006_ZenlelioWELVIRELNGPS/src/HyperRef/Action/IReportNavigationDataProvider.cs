/*
 * Read-only navigation settings: databinding takeover from the source element, search criteria
 * mode and favorite, filter and naming switches, and page filter groups, names and keywords.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
  public interface IReportNavigationDataProvider
  {
    bool ApplyDatabindingFromSourceElement { get; }

    ApplySearchCriteriaMode ApplySearchCriteriaMode { get; }

    SearchCriteriaFavorite Favorite { get; }

    bool UseMultiType { get; }

    bool UseDataNames { get; }

    bool UseInspectionPlanFilter { get; }

    bool UseAdvancedFilter { get; }

    string[] PageFilterGroups { get; }

    string[] PageFilterNames { get; }

    string[] PageFilterKeywords { get; }
  }
}

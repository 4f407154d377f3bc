using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  /// <summary>
  /// Arguments for measurement values changed event.
  /// </summary>
  public class MeasurementValuesChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementValuesChangedEventArgs"/> class.
    /// </summary>
    /// <param name="requestDataMode">Request data mode.</param>
    /// <param name="selectors">Search criteria selectors.</param>
    /// <param name="pageDataBindingInformation">Data binding information for selectors, in case of pagination.</param>
    public MeasurementValuesChangedEventArgs(
      RequestDataMode requestDataMode,
      IReadOnlyCollection<SearchCriteriaSelector> selectors,
      IDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformation = null)
    {
      // The selectors and binding dictionary are stored by reference, not copied. Later changes by
      // the sender are visible to handlers.
      RequestDataMode = requestDataMode;
      Selectors = selectors;
      // Null when the request is not paginated, so handlers must check before use.
      PageDataBindingInformation = pageDataBindingInformation;
    }

    /// <summary>
    /// Gets search criteria selectors.
    /// </summary>
    public IReadOnlyCollection<SearchCriteriaSelector> Selectors { get; }

    /// <summary>
    /// Gets data binding information for selectors, in case of pagination.
    /// </summary>
    public IDictionary<SearchCriteriaSelector, PageDataBindingInformation> PageDataBindingInformation { get; }

    /// <summary>
    /// Gets request data mode.
    /// </summary>
    public RequestDataMode RequestDataMode { get; }
  }
}

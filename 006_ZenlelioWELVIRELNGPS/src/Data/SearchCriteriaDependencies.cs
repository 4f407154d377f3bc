/*
 * Adapts a Report and a QdbSelectionControlSettings to the dependency interface of
 * MeasurementSearchCriteria. Base pages come from the report, and the search criteria mode is read
 * from and written to the selection settings.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using MeasurementSearchCriteria = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls;

namespace Zenlelio.WELVIREL.NGPS.Data;

public class SearchCriteriaDependencies : MeasurementSearchCriteria.ISearchCriteriaDependencies
{
  private readonly Report _Report;
  private readonly QdbSelectionControlSettings _SelectionControlSettings;

  public SearchCriteriaDependencies(Report report, QdbSelectionControlSettings selectionControlSettings)
  {
    // Both arguments are required. A null one throws here instead of failing later on first
    // property access.
    _Report = report ?? throw new ArgumentNullException(nameof(report));
    _SelectionControlSettings = selectionControlSettings ?? throw new ArgumentNullException(nameof(selectionControlSettings));
  }

  /// <summary>
  /// GetBasePages is called again on every access, so callers see the report's current pages.
  /// </summary>
  public IEnumerable<Page> BasePages => _Report.GetBasePages();

  public MeasurementSearchCriteria.SearchCriteriaMode SearchCriteriaMode
  {
    get => _SelectionControlSettings.SearchCriteriaMode;
    set => _SelectionControlSettings.SearchCriteriaMode = value;
  }
}

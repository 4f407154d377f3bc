using System.Collections.Generic;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
  /// <summary>
  /// Describes a provider object for <see cref="SystemVar"/>.
  /// </summary>
  public interface ISystemVarDataProvider
  {
    /// <summary>
    /// Provides active measurements for this page.
    /// </summary>
    /// <param name="measurementIndex">Measurement index of interest. If value is provided then only measurements having
    /// this measurement index are returned. Otherwise all measurements are returned.</param>
    IMeasurementViewCollection GetMeasurements(int? measurementIndex = null);

    /// <summary>
    /// Provides <see cref="InspectionPlanEntity"/>s based upon characteristics present on page after applying SortOrder.
    /// </summary>
    /// <param name="fallbackToPageEntities">When true, page characteristics will be provided and system vars will work,
    /// but highlighting <see cref="InspectionPlanEntity"/> will not work.</param>
    /// <param name="sort">Determines whether <see cref="InspectionPlanEntity"/>s will be sorted.</param>
    /// <returns><see cref="IList{InspectionPlanEntity}"/> object.</returns>
    IList<IInspectionPlanEntity> GetEntities(bool fallbackToPageEntities = true, bool sort = false);
  }
}

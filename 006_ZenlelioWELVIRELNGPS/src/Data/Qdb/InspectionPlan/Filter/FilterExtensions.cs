using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
    /// <summary>
    /// Represents a collection of methods regarding the filter usage in Qdb.
    /// </summary>
    public static class FilterExtensions
    {
        /// <summary>
        /// Sets the visible path in the filter by all characteristics referenced by the currently used report in the current connection
        /// </summary>
        /// <param name="filter">The <see cref="Filter"/> object.</param>
        /// <param name="provider">The <see cref="DataProvider "/> object.</param>
        public static void BuildReferencedCharacteristicsFilter(this Filter filter, DataProvider provider)
        {
            // Event handling is paused so clearing and refilling the paths do not raise change
            // events for each step, and is re-enabled once at the end.
            filter.DisableEventHandling();

            filter.VisiblePaths.Clear();

            filter.VisiblePaths.UnionWith(GetReferencedCharacteristics(provider));
            filter.FilterMode = FilterMode.UseVisiblePaths;

            filter.EnableEventHandling(true);
        }

        /// <summary>
        /// Sets the visible path in the filter by all characteristics not referenced by the currently used report in the current connection
        /// </summary>
        /// <param name="filter">The <see cref="Filter"/> object.</param>
        /// <param name="provider">The <see cref="DataProvider "/> object.</param>
        /// <param name="filterOutWholeMeasurementsPoints">If true the filter thin out the measurements point as a whole.
        /// Otherwise only the referenced characters will be removed</param>
        public static void BuildUnReferencedCharacteristicsFilter(this Filter filter, DataProvider provider, bool filterOutWholeMeasurementsPoints)
        {
            // Gathered before the null check; a null provider yields an empty set, and then the
            // filter is left untouched.
            var referencedCharacteristics = GetReferencedCharacteristics(provider);
            
            if (provider != null)
            {
                filter.DisableEventHandling();

                filter.VisiblePaths.Clear();

                // Starts from every entity in the inspection plan, root included, and then removes
                // the referenced ones.
                filter.VisiblePaths.UnionWith(provider.InspectionPlanService.InspectionPlanModel
                    .EnumerateDescendants(PathInformation.Root, EnumerationMode.DescendantsAndSelf, false, false).Select(e => e.Path));
                
                if (filterOutWholeMeasurementsPoints)
                {
                    var referencedCharacteristicsExtention = new HashSet<PathInformation>(referencedCharacteristics);
                    foreach (var referencedCharacteristic in  referencedCharacteristics)
                    {
                        // A characteristic whose parent is also a characteristic is a sub-point of
                        // a measurement point, so the parent and all of the parent's children are
                        // hidden together.
                        if (referencedCharacteristic.Type == InspectionPlanEntity.Characteristic 
                            && referencedCharacteristic.ParentPath.Type == InspectionPlanEntity.Characteristic)
                        {
                            referencedCharacteristicsExtention.UnionWith(new[] { referencedCharacteristic.ParentPath});
                            referencedCharacteristicsExtention.UnionWith(
                                provider.InspectionPlanService.InspectionPlanModel
                                    .EnumerateDescendants(referencedCharacteristic.ParentPath, EnumerationMode.AllExceptSelf, false, false).Select(e => e.Path));
                        }
                    }
                    filter.VisiblePaths.ExceptWith(referencedCharacteristicsExtention);
                }
                else
                {
                    filter.VisiblePaths.ExceptWith(referencedCharacteristics);
                }
                filter.FilterMode = FilterMode.UseVisiblePaths;

                filter.EnableEventHandling(true);
            }
        }
        
        private static HashSet<PathInformation> GetReferencedCharacteristics(DataProvider provider)
        {
            var referencedCharacteristics = new HashSet<PathInformation>();
            if (provider != null)
            {
                // Only visible pages count, and only elements that are data-bound and request
                // measurement values; entities without a path are skipped.
                foreach (var page in provider.Report.Pages.Where(p=> p.Visible))
                {
                    foreach (var element in Zenlelio.WELVIREL.NGPS.Globals.ElementFinder.FindAll(page, true).Where(e=> e.DataBinding != null 
                        && e.RequestedMeasurementDataOnUpdate == MeasurementDataType.MeasurementValues))
                    {
                        foreach (var entity in provider.DataBindingService.GetEntities(element, false))
                        {
                            var path = entity.Path;
                            if (path != null)
                            {
                                referencedCharacteristics.Add(path);
                            }
                        }
                    }
                }
            }
            return referencedCharacteristics;
        }
    }
}

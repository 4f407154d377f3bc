/*
 * Converts inspection plan paths and tagged nodes into DataName values, and turns a DataName back
 * into a tag by looking up its entity. Each lookup goes through the lookup service passed in.
 * Missing input, a missing service, or a tag of another type gives DataName.Empty or null instead
 * of an exception.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
#nullable enable
namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
    public static class DataNameHelper
    {
        public static DataName ToDataName(this PathInformation path,
                                           IInspectionPlanLookupService inspectionPlanLookupService)
        {
            //This can happen, if QDB & PiWeb connection gets lost, while a report tab is open.
            if (path == null || inspectionPlanLookupService == null)
            {
                return DataName.Empty;
            }

            IInspectionPlanEntity entity = inspectionPlanLookupService.GetEntity(path);
            // When the lookup finds no entity, the DataName is built from the path alone, so the
            // binding keeps its path.
            return entity != null
                    ? new DataName(entity)
                    : new DataName(path);
        }

        public static DataName ToDataName(this IDataTag node)
        {
            if (node == null || node.Tag == null)
            {
                return DataName.Empty;
            }

            if (node.Tag is IInspectionPlanEntity ipe)
            {
                return new DataName(ipe);
            }

            // A database connection tag stands for the root part, so it maps to the shared root
            // part DataName.
            if (node.Tag is DatabaseConnection)
            {
                return DataBinding.RootPartDataName;
            }

            return DataName.Empty;
        }

        public static IDataTag? ToDataTag(
            this DataName dataName,
            IInspectionPlanLookupService inspectionPlanLookupService)
        {
            if (inspectionPlanLookupService == null || dataName.IsEmpty)
            {
                return null;
            }

            // Returns null when the path no longer resolves to an entity.
            IInspectionPlanEntity ipe = inspectionPlanLookupService.GetEntity(dataName.Path);
            return ipe != null
                    ? new InspectionPlanEntityDataTag(
                        inspectionPlanLookupService,
                        ipe)
                    : null;
        }
    }
}

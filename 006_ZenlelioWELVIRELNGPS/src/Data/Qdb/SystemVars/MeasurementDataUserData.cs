/*
 * Pairs a list of inspection plan entities with a measurement view collection in read-only
 * properties that are set once by the constructor, and rejects a null entity list.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    public class MeasurementDataUserData
    {
        public MeasurementDataUserData(System.Collections.Generic.IList<Zenlelio.WELVIREL.PiWeb.InspectionPlan.IInspectionPlanEntity> entities, MeasurementService.IMeasurementViewCollection measurementData)
        {
            // Only the entity list is checked, so a null measurement collection is stored as is.
            if (entities == null)
                throw new System.ArgumentNullException("entities");

            MeasurementData = measurementData;
            Entities = entities;
        }

        public Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService.IMeasurementViewCollection MeasurementData {get;}

        public System.Collections.Generic.IList<Zenlelio.WELVIREL.PiWeb.InspectionPlan.IInspectionPlanEntity> Entities {get; }
    }
}

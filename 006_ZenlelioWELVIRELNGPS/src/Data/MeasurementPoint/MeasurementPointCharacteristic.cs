/*
 * Captures the path, nominal value and desired value of one inspection plan characteristic from
 * either of two entity types, and derives its direction from the path name.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint {
    public class MeasurementPointCharacteristic {

        #region fields

        /// <summary>
        /// Attribute keys from which the InspectionPlanBase constructor reads the desired and
        /// nominal values.
        /// </summary>
        private const ushort DesiredValueKey = 2100;
        private const ushort NominalValueKey = 2101;

        #endregion

        #region Constructors

        public MeasurementPointCharacteristic(IInspectionPlanEntity entity) {
            if(entity == null)
                throw new ArgumentNullException(nameof(entity));

            this.Path = entity.Path;
            this.Nominal = entity.GetNominal();
            this.Desired = entity.GetDesired ();
        }

        public MeasurementPointCharacteristic(InspectionPlanBase entity) {
            // The cast to object makes this a reference null check, so any overloaded == on the
            // type is not used.
            if((object)entity == null)
                throw new ArgumentNullException(nameof(entity));

            this.Path = entity.Path;
            this.Nominal = entity.GetDoubleAttributeValue(NominalValueKey);
            this.Desired = entity.GetDoubleAttributeValue(DesiredValueKey);
        }

        #endregion

        #region Properties

        public PathInformation Path { get; }
        /// <summary>
        /// Recomputed on each read from the last path segment; null when the name matches neither
        /// helper pattern.
        /// </summary>
        public string Direction => MeasurementPointHelper.GetDirection(this.Path.Name);
        public double? Nominal { get; }
        public double? Desired { get; }

        #endregion
    }
}

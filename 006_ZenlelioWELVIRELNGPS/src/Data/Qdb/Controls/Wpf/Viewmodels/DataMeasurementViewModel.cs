/*
 * A measurement view model that passes the DataMeasurement to the base MeasurementViewModel and
 * also exposes it under its concrete type, so callers need no cast.
 */
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class DataMeasurementViewModel : MeasurementViewModel
    {
        public DataMeasurementViewModel([NotNull] DataMeasurement model, [NotNull] AbstractInspectionPlanModel inspectionPlan)
            : base(model, inspectionPlan)
        {
            DataMeasurement = model;
        }

        public DataMeasurement DataMeasurement { get; }
    }
}

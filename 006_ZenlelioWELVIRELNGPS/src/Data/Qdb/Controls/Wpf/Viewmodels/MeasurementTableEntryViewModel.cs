namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    #region usings

    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    #endregion

    /// <summary>
    /// Class MeasurementTableEntryViewModel.
    /// Implements the <see cref="MeasurementViewModel" />
    /// </summary>
    /// <seealso cref="MeasurementViewModel" />
    public class MeasurementTableEntryViewModel : MeasurementViewModel
    {
        /// <summary>
        /// Backing field for <see cref="Missing" /> property.
        /// </summary>
        private bool _Missing;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementTableEntryViewModel" /> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="inspectionPlan">The inspection plan model.</param>
        /// <param name="missing">If this measurement is missing</param>
        public MeasurementTableEntryViewModel( SimpleMeasurement model, AbstractInspectionPlanModel inspectionPlan, bool missing = false )
            : base( model, inspectionPlan )
        {
            // Set once at construction from the caller's check; true means the measurement was a
            // previous selection that only the fallback lookup by UUID found.
            _Missing = missing;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is missing.
        /// </summary>
        /// <value><c>true</c> if this instance is missing; otherwise, <c>false</c>.</value>
        public bool Missing
        {
            get { return _Missing; }
            // Raises a property change only when the value actually changes, so bound row styling
            // refreshes.
            set { Set( ref _Missing, value ); }
        }
    }
}

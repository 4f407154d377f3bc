using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using QdbService = InformationService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// ViewModel thas shows database usage information.
    /// </summary>
    public class UsageInformationViewModel : ViewModelBase<QdbService.UsageInformation>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UsageInformationViewModel"/> class.
        /// </summary>
        /// <param name="model">Information about database usage.</param>
        public UsageInformationViewModel(QdbService.UsageInformation model) : base(model)
        {
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets the number of parts.
        /// </summary>
        public int PartCount => Model.PartCount;

        /// <summary>
        /// Gets the number of characteristics.
        /// </summary>
        public int CharacteristicCount => Model.CharacteristicCount;

        /// <summary>
        /// Gets the number of measurements.
        /// </summary>
        public int MeasurementCount => Model.MeasurementCount;

        /// <summary>
        /// Gets the number of values.
        /// </summary>
        public int ValueCount => Model.ValueCount;

        /// <summary>
        /// Gets the number of raw data.
        /// </summary>
        public int RawDataCount => Model.RawDataCount;

        /// <summary>
        /// Gets the size of the inspection plan.
        /// </summary>
        public long InspectionPlanSize => Model.InspectionPlanSize * 1024L;

        /// <summary>
        /// Gets the size of measurements.
        /// </summary>
        public long MeasurementSize => Model.MeasurementSize * 1024L;

        /// <summary>
        /// Gets the size of values.
        /// </summary>
        public long ValueSize => Model.ValueSize * 1024L;

        /// <summary>
        /// Gets the size of the raw data.
        /// </summary>
        public long RawDataSize => Model.RawDataSize * 1024L;

        /// <summary>
        /// Gets the maximum database size.
        /// </summary>
        public long DatabaseSizeMax => Model.DatabaseSizeMax * 1024L;

        /// <summary>
        /// Gets the allocated database size.
        /// </summary>
        public long DatabaseSize => Model.DatabaseSize * 1024L;
        #endregion
    }
}

namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels
{
    using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
    using Zenlelio.WELVIREL.PiWeb.Common.Util;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    /// <summary>
    /// A view model for a <see cref="IGageStudyConfigurationCategoryViewModel"/> capability range check.
    /// </summary>
    internal class CapabilityRangeCheckViewModel : ViewModelBase
    {
        #region Member

        /// <summary>
        /// The check to display.
        /// </summary>
        private readonly CapabilityRangeCheck _Check;

        /// <summary>
        /// Indicates whether this check is active.
        /// </summary>
        private bool _IsActive;

        /// <summary>
        /// Gets or sets the lower limit.
        /// </summary>
        private double _CapabilityLimit;

        /// <summary>
        /// Gets or sets the upper partiall capability limit.
        /// </summary>
        private double _PartialCapabilityLimit;

        /// <summary>
        /// Gets or sets the name of the value to check.
        /// </summary>
        private string _ValueName;

        /// <summary>
        /// The factor the limits are scaled with for display and divided by on save.
        /// </summary>
        private double _DisplayFactor;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CapabilityRangeCheckViewModel"/> class.
        /// </summary>
        /// <param name="valueName">The name of the value to check.</param>
        /// <param name="check">The check to display.</param>
        /// <param name="displayFactor">The factor the limits are scaled with for display.</param>
        public CapabilityRangeCheckViewModel(string valueName, CapabilityRangeCheck check, double displayFactor = 1.0)
        {
            // A factor of zero or below would make the division in Save fail or flip signs, so it
            // falls back to 1.0; a factor of 100 shows a stored 0.1 as 10.
            _DisplayFactor = displayFactor.IsLessThanOrEqualTo(0.0) ? 1.0 : displayFactor;
            _ValueName = valueName;
            _Check = check;
            // The factor must be set before Initialize, which scales the stored limits with it.
            this.Initialize();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the name of the value to check.
        /// </summary>
        public string ValueName
        {
            get => _ValueName;

            set => this.Set(ref _ValueName, value);
        }

        /// <summary>
        /// Gets or sets whether this check is active.
        /// </summary>
        public bool IsActive
        {
            get => _IsActive;

            set => this.Set(ref _IsActive, value);
        }

        /// <summary>
        /// Gets or sets the lower limit.
        /// </summary>
        public double CapabilityLimit
        {
            get => _CapabilityLimit;

            set => this.Set(ref _CapabilityLimit, value);
        }

        /// <summary>
        /// Gets or sets the upper partiall capability limit.
        /// </summary>
        public double PartialCapabilityLimit
        {
            get => _PartialCapabilityLimit;

            set => this.Set(ref _PartialCapabilityLimit, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes this view model.
        /// </summary>
        private void Initialize()
        {
            IsActive = _Check.Active;
            // Scaling happens only here and is undone in Save; a stored 0.15 with factor 100
            // displays as 15.
            CapabilityLimit = _Check.CapabilityLimit * _DisplayFactor;
            PartialCapabilityLimit = _Check.PartlyCapabilityLimit * _DisplayFactor;
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        public void Save()
        {
            // Nothing is written to the check until Save, so discarding the dialog leaves the
            // check unchanged.
            _Check.Active = IsActive;
            // Divides by the same factor used in Initialize so an unedited value round-trips, e.g.
            // a displayed 15 is stored back as 0.15.
            _Check.CapabilityLimit = CapabilityLimit / _DisplayFactor;
            _Check.PartlyCapabilityLimit = PartialCapabilityLimit / _DisplayFactor;
        }

        #endregion
    }
}

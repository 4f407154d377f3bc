namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels
{
    using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    /// <summary>
    /// A view model for a <see cref="IGageStudyConfigurationCategoryViewModel"/> integer capability check.
    /// </summary>
    internal class IntegerCapabilityCheckViewModel : ViewModelBase
    {
        #region Member

        /// <summary>
        /// The check to display.
        /// </summary>
        private readonly IntegerCapabilityCheck _Check;

        /// <summary>
        /// Indicates whether this check is active.
        /// </summary>
        private bool _IsActive;

        /// <summary>
        /// Gets or sets the lower limit.
        /// </summary>
        private int _CapabilityLimit;

        /// <summary>
        /// Gets or sets the name of the value to check.
        /// </summary>
        private string _ValueName;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerCapabilityCheckViewModel"/> class.
        /// </summary>
        /// <param name="valueName">The name of the value to check.</param>
        /// <param name="check">The check to display.</param>
        public IntegerCapabilityCheckViewModel(string valueName, IntegerCapabilityCheck check)
        {
            // Values are copied from the check once; edits stay local until Save.
            _ValueName = valueName;
            _Check = check;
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
        public int CapabilityLimit
        {
            get => _CapabilityLimit;

            set => this.Set(ref _CapabilityLimit, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes this view model.
        /// </summary>
        private void Initialize()
        {
            IsActive = _Check.Active;
            // Integer limits are taken as stored, with no display scaling.
            CapabilityLimit = _Check.CapabilityLimit;
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        public void Save()
        {
            // Save overwrites the check unconditionally, even when nothing was edited.
            _Check.Active = IsActive;
            _Check.CapabilityLimit = CapabilityLimit;
        }

        #endregion
    }
}

namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels
{
    using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    /// <summary>
    /// A view model for a <see cref="IGageStudyConfigurationCategoryViewModel"/> integer range check.
    /// </summary>
    internal class IntegerRangeCheckViewModel : ViewModelBase
    {
        #region Member

        /// <summary>
        /// The check to display.
        /// </summary>
        private readonly SimpleRangeCheck _Check;

        /// <summary>
        /// Indicates whether this check is active.
        /// </summary>
        private bool _IsActive;

        /// <summary>
        /// Gets or sets the lower limit.
        /// </summary>
        private int _LowerLimit;

        /// <summary>
        /// Gets or sets the upper limit.
        /// </summary>
        private int _UpperLimit;

        /// <summary>
        /// Gets or sets the name of the value to check.
        /// </summary>
        private string _ValueName;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerRangeCheckViewModel"/> class.
        /// </summary>
        /// <param name="valueName">The name of the value to check.</param>
        /// <param name="check">The check to display.</param>
        public IntegerRangeCheckViewModel(string valueName, SimpleRangeCheck check)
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
        public int LowerLimit
        {
            get => _LowerLimit;

            set => this.Set(ref _LowerLimit, value);
        }

        /// <summary>
        /// Gets or sets the upper limit.
        /// </summary>
        public int UpperLimit
        {
            get => _UpperLimit;

            set => this.Set(ref _UpperLimit, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes this view model.
        /// </summary>
        private void Initialize()
        {
            IsActive = _Check.Active;
            // Lower and upper limits are copied as they are; no ordering between them is enforced
            // here.
            LowerLimit = _Check.LowerLimit;
            UpperLimit = _Check.UpperLimit;
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        public void Save()
        {
            // Save writes both limits without checking that the lower limit is at most the upper
            // limit.
            _Check.Active = IsActive;
            _Check.LowerLimit = LowerLimit;
            _Check.UpperLimit = UpperLimit;
        }

        #endregion
    }
}

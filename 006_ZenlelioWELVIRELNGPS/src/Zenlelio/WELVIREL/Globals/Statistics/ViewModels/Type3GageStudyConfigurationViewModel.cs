namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels
{
    using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    /// <summary>
    /// A view model for the type3 section of a <see cref="GageStudyConfiguration"/>.
    /// </summary>
    internal class Type3GageStudyConfigurationViewModel : ViewModelBase, IGageStudyConfigurationCategoryViewModel
    {
        #region Member

        /// <summary>
        /// The configuration to display.
        /// </summary>
        private readonly Type3GageStudyConfiguration _Configuration;

        /// <summary>
        /// Gets or sets the reference figure to use.
        /// </summary>
        private ReferenceFigure _ReferenceFigure;

        /// <summary>
        /// Gets or sets the process variation factor.
        /// </summary>
        private double _ProcessVariationFactor;

        /// <summary>
        /// Gets or sets the calculation method to use.
        /// </summary>
        private CalculationMethod _CalculationMethod;

        /// <summary>
        /// Title of the page
        /// </summary>
        private string _Title;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Type3GageStudyConfigurationViewModel"/> class.
        /// </summary>
        /// <param name="configuration">The configuration to display.</param>
        public Type3GageStudyConfigurationViewModel(Type3GageStudyConfiguration configuration)
        {
            _Configuration = configuration;
            // Type 3 has no AV check or appraiser count; EV and RR are scaled by 100 for display.
            this.EvCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type3GageStudyConfigurationViewModel>("ev"), _Configuration.EVCheck, 100.0);
            this.RrCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type3GageStudyConfigurationViewModel>("rr"), _Configuration.RRCheck, 100.0);
            this.NdcCheck = new IntegerCapabilityCheckViewModel(ResourceHelper.Get<Type3GageStudyConfigurationViewModel>("ndc"), _Configuration.NDCCheck);
            this.NumberPartsCheck = new IntegerRangeCheckViewModel(ResourceHelper.Get<Type3GageStudyConfigurationViewModel>("nop"), _Configuration.NumberPartsCheck);
            this.NumberTrialsCheck = new IntegerRangeCheckViewModel(ResourceHelper.Get<Type3GageStudyConfigurationViewModel>("not"), _Configuration.NumberTrialsCheck);
            // Checks are created before Initialize so they exist when bindings first read them.
            this.Initialize();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the reference figure to use.
        /// </summary>
        public ReferenceFigure ReferenceFigure
        {
            get => _ReferenceFigure;
            set => this.Set(ref _ReferenceFigure, value);
        }

        /// <summary>
        /// Gets or sets the process variation factor.
        /// </summary>
        public double ProcessVariationFactor
        {
            get => _ProcessVariationFactor;
            set => this.Set(ref _ProcessVariationFactor, value);
        }

        /// <summary>
        /// Gets or sets the calculation method to use.
        /// </summary>
        public CalculationMethod CalculationMethod
        {
            get => _CalculationMethod;
            set => this.Set(ref _CalculationMethod, value);
        }

        /// <summary>
        /// Gets the EV range check settings.
        /// </summary>
        public CapabilityRangeCheckViewModel EvCheck { get; }

        /// <summary>
        /// Gets the RR range check settings.
        /// </summary>
        public CapabilityRangeCheckViewModel RrCheck { get; }

        /// <summary>
        /// Gets the NDC integer range check settings.
        /// </summary>
        public IntegerCapabilityCheckViewModel NdcCheck { get; }

        /// <summary>
        /// Gets the NOP range check settings.
        /// </summary>
        public IntegerRangeCheckViewModel NumberPartsCheck { get; }

        /// <summary>
        /// Gets the NOT range check settings.
        /// </summary>
        public IntegerRangeCheckViewModel NumberTrialsCheck { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes this view model.
        /// </summary>
        private void Initialize()
        {
            // The title comes from resources, replacing any Title set by an object initializer
            // only if that ran earlier.
            Title = ResourceHelper.Get<Type3GageStudyConfigurationViewModel>(nameof(Title));
            ReferenceFigure = _Configuration.ReferenceFigure;
            ProcessVariationFactor = _Configuration.ProcessVariationFactor;
            CalculationMethod = _Configuration.CalculationMethod;
        }

        public string Title
        {
            get => _Title;
            set => Set(ref _Title, value);
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        public void Save()
        {
            // Page-level values are written first, then each check saves its own values.
            _Configuration.ReferenceFigure = ReferenceFigure;
            _Configuration.ProcessVariationFactor = ProcessVariationFactor;
            _Configuration.CalculationMethod = CalculationMethod;

            // Each check must be saved here; a check left out keeps its old stored values.
            EvCheck.Save();
            RrCheck.Save();
            NdcCheck.Save();
            NumberPartsCheck.Save();
            NumberTrialsCheck.Save();
        }

        #endregion
    }
}

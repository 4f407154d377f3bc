namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels
{
    using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    /// <summary>
    /// A view model for the type2 section of a <see cref="GageStudyConfiguration"/>.
    /// </summary>
    internal class Type2GageStudyConfigurationViewModel : ViewModelBase, IGageStudyConfigurationCategoryViewModel
    {
        #region Member

        /// <summary>
        /// The configuration to display.
        /// </summary>
        private readonly Type2GageStudyConfiguration _Configuration;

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
        /// Initializes a new instance of the <see cref="Type2GageStudyConfigurationViewModel"/> class.
        /// </summary>
        /// <param name="configuration">The configuration to display.</param>
        public Type2GageStudyConfigurationViewModel(Type2GageStudyConfiguration configuration)
        {
            _Configuration = configuration;
            // EV, AV and RR limits are scaled by 100 for display as percentages and divided back
            // on save.
            this.EvCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type2GageStudyConfigurationViewModel>("ev"), _Configuration.EVCheck, 100.0);
            this.AvCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type2GageStudyConfigurationViewModel>("av"), _Configuration.AVCheck, 100.0);
            this.RrCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type2GageStudyConfigurationViewModel>("rr"), _Configuration.RRCheck, 100.0);
            // The ndc check is an integer and shown without scaling.
            this.NdcCheck = new IntegerCapabilityCheckViewModel(ResourceHelper.Get<Type2GageStudyConfigurationViewModel>("ndc"), _Configuration.NDCCheck);
            this.NumberAppraisersCheck = new IntegerRangeCheckViewModel(ResourceHelper.Get<Type2GageStudyConfigurationViewModel>("noa"), _Configuration.NumberAppraisersCheck);
            this.NumberPartsCheck = new IntegerRangeCheckViewModel(ResourceHelper.Get<Type2GageStudyConfigurationViewModel>("nop"), _Configuration.NumberPartsCheck);
            this.NumberTrialsCheck = new IntegerRangeCheckViewModel(ResourceHelper.Get<Type2GageStudyConfigurationViewModel>("not"), _Configuration.NumberTrialsCheck);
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
        /// Gets the AV range check settings.
        /// </summary>
        public CapabilityRangeCheckViewModel AvCheck { get; }

        /// <summary>
        /// Gets the RR range check settings.
        /// </summary>
        public CapabilityRangeCheckViewModel RrCheck { get; }

        /// <summary>
        /// Gets the NDC integer range check settings.
        /// </summary>
        public IntegerCapabilityCheckViewModel NdcCheck { get; }

        /// <summary>
        /// Gets the NOA range check settings.
        /// </summary>
        public IntegerRangeCheckViewModel NumberAppraisersCheck { get; }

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
            Title = ResourceHelper.Get<Type2GageStudyConfigurationViewModel>(nameof(Title));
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
            AvCheck.Save();
            RrCheck.Save();
            NdcCheck.Save();
            NumberAppraisersCheck.Save();
            NumberPartsCheck.Save();
            NumberTrialsCheck.Save();
        }

        #endregion
    }
}

namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels
{
    using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    /// <summary>
    /// A view model for the type1 section of a <see cref="GageStudyConfiguration"/>.
    /// </summary>
    internal class Type1GageStudyConfigurationViewModel : ViewModelBase, IGageStudyConfigurationCategoryViewModel
    {
        #region Member

        /// <summary>
        /// The configuration to display.
        /// </summary>
        private readonly Type1GageStudyConfiguration _Configuration;

        /// <summary>
        /// Gets or sets the reference figure to use.
        /// </summary>
        private ReferenceFigure _ReferenceFigure;

        /// <summary>
        /// Gets or sets the process variation factor.
        /// </summary>
        private double _ProcessVariationFactor;

        /// <summary>
        /// Gets or sets the cg deviation factor.
        /// </summary>
        private double _CgDeviationFactor;

        /// <summary>
        /// This default is replaced by the resource string in Initialize.
        /// </summary>
        private string _Title = "Type 1";

        /// <summary>
        /// Gets or sets the cg reference figure factor.
        /// </summary>
        private double _CgReferenceFigureFactor;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Type1GageStudyConfigurationViewModel"/> class.
        /// </summary>
        /// <param name="configuration">The configuration to display.</param>
        public Type1GageStudyConfigurationViewModel(Type1GageStudyConfiguration configuration)
        {
            _Configuration = configuration;
            // Bias and resolution limits are scaled by 100 for display as percentages; Cg and Cgk
            // use the default factor of 1 and show stored values.
            this.BiasCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type1GageStudyConfigurationViewModel>("bias"), _Configuration.BiasCheck,100.0);
            this.CgCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type1GageStudyConfigurationViewModel>("cg"), _Configuration.CgCheck);
            this.CgkCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type1GageStudyConfigurationViewModel>("cgk"), _Configuration.CgkCheck);
            this.ResolutionCheck = new CapabilityRangeCheckViewModel(ResourceHelper.Get<Type1GageStudyConfigurationViewModel>("resolution"), _Configuration.ResolutionCheck, 100.0);
            this.NumberOfMeasurementsCheck = new IntegerRangeCheckViewModel(ResourceHelper.Get<Type1GageStudyConfigurationViewModel>("nom"), _Configuration.NumberMeasurementsCheck);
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
        /// Gets or sets the cg deviation factor.
        /// </summary>
        public double CgDeviationFactor
        {
            get => _CgDeviationFactor;

            set
            {
                // Set returns true only when the value changed, so the dependent Cgk factor is
                // re-announced only then.
                if (Set(ref _CgDeviationFactor, value))
                {
                    RaisePropertyChanged(nameof(CgkDeviationFactor));
                }
            }
        }

        /// <summary>
        /// Gets or sets the cg reference figure factor.
        /// </summary>
        public double CgReferenceFigureFactor
        {
            get => _CgReferenceFigureFactor;

            set
            {
                if (Set(ref _CgReferenceFigureFactor, value))
                {
                    RaisePropertyChanged(nameof(CgkReferenceFigureFactor));
                }
            }
        }

        /// <summary>
        /// Gets the cgk deviation factor.
        /// </summary>
        public double CgkDeviationFactor
        {
            // Derived, not stored: a Cg deviation factor of 6 shows a Cgk factor of 3.
            get => _CgDeviationFactor / 2;
        }

        /// <summary>
        /// Gets the cgk reference figure factor.
        /// </summary>
        public double CgkReferenceFigureFactor
        {
            // Derived, not stored: a Cg reference figure factor of 0.2 shows a Cgk factor of 0.1.
            get => _CgReferenceFigureFactor / 2;
        }

        /// <summary>
        /// Gets the bias range check settings.
        /// </summary>
        public CapabilityRangeCheckViewModel BiasCheck { get; }

        /// <summary>
        /// Gets the CG range check settings.
        /// </summary>
        public CapabilityRangeCheckViewModel CgCheck { get; }

        /// <summary>
        /// Gets the CGK range check settings.
        /// </summary>
        public CapabilityRangeCheckViewModel CgkCheck { get; }

        /// <summary>
        /// Gets the resolution range check settings.
        /// </summary>
        public CapabilityRangeCheckViewModel ResolutionCheck { get; }

        /// <summary>
        /// Gets the number of measurements check settings.
        /// </summary>
        public IntegerRangeCheckViewModel NumberOfMeasurementsCheck { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes this view model.
        /// </summary>
        private void Initialize()
        {
            Title = ResourceHelper.Get<Type1GageStudyConfigurationViewModel>(nameof(Title));
            ReferenceFigure = _Configuration.ReferenceFigure;
            ProcessVariationFactor = _Configuration.ProcessVariationFactor;
            CgDeviationFactor = _Configuration.CgDeviationFactor;
            CgReferenceFigureFactor = _Configuration.CgReferenceFigureFactor;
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
            _Configuration.ReferenceFigure = ReferenceFigure;
            _Configuration.ProcessVariationFactor = ProcessVariationFactor;
            // The Cgk factors are never saved; they always follow from the Cg factors.
            _Configuration.CgDeviationFactor = CgDeviationFactor;
            _Configuration.CgReferenceFigureFactor = CgReferenceFigureFactor;

            // Check view models hold their own edits, so each must be saved or its changes are
            // lost.
            BiasCheck.Save();
            CgCheck.Save();
            CgkCheck.Save();
            ResolutionCheck.Save();
            NumberOfMeasurementsCheck.Save();
        }
        #endregion
    }
}

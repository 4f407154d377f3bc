namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels
{
    using System.Windows.Data;
    using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using System.ComponentModel;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    /// <summary>
    /// A view model for the global section of a <see cref="GageStudyConfiguration"/>.
    /// </summary>
    internal class GlobalGageStudyConfigurationViewModel : ViewModelBase, IGageStudyConfigurationCategoryViewModel
    {
        #region Member

        /// <summary>
        /// The configuration to display.
        /// </summary>
        private readonly GageStudyConfiguration _Configuration;

        /// <summary>
        /// The inspection plan lookup service.
        /// </summary>
        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

        /// <summary>
        /// Gets or sets the attribute key holding the appraisers identification value.
        /// </summary>
        private ushort _AppraiserKey;

        /// <summary>
        /// Gets or sets the attribute key holding the parts identification value.
        /// </summary>
        private ushort _PartKey;

        /// <summary>
        /// Gets or sets the significance/confidence level.
        /// </summary>
        private SignificanceLevel _SignificanceLevel;

        /// <summary>
        /// Title of the page
        /// </summary>
        private string _Title;
        private ICollectionView _PartMeasurementKeysView;
        private ICollectionView _AppraiserMeasurementKeysView;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalGageStudyConfigurationViewModel"/> class.
        /// </summary>
        /// <param name="configuration">The configuration to display.</param>
        /// <param name="inspectionPlanLookupService">The inspection plan lookup service.</param>
        public GlobalGageStudyConfigurationViewModel(GageStudyConfiguration configuration, IInspectionPlanLookupService inspectionPlanLookupService)
        {
            // The configuration and service must be stored before Initialize, which reads from
            // both.
            _Configuration = configuration;
            _InspectionPlanLookupService = inspectionPlanLookupService;
            this.Initialize();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the attribute key holding the appraisers identification value.
        /// </summary>
        public ushort AppraiserKey
        {
            get => _AppraiserKey;
            set => this.Set(ref _AppraiserKey, value);
        }

        /// <summary>
        /// Gets or sets the attribute key holding the parts identification value.
        /// </summary>
        public ushort PartKey
        {
            get => _PartKey;
            set => this.Set(ref _PartKey, value);
        }

        /// <summary>
        /// Gets or sets the significance/confidence level.
        /// </summary>
        public SignificanceLevel SignificanceLevel
        {
            get => _SignificanceLevel;
            set => this.Set(ref _SignificanceLevel, value);
        }

        public ICollectionView PartMeasurementKeysView
        {
            get => _PartMeasurementKeysView;
            private set => Set(ref _PartMeasurementKeysView, value);
        }

        public ICollectionView AppraiserMeasurementKeysView
        {
            get => _AppraiserMeasurementKeysView;
            private set => Set(ref _AppraiserMeasurementKeysView, value);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes this view model.
        /// </summary>
        private void Initialize()
        {
            // This overwrites any Title set by the caller only if Initialize runs after it; here
            // it runs in the constructor, so an object initializer Title set afterwards wins.
            Title = ResourceHelper.Get<GlobalGageStudyConfigurationViewModel>(nameof(Title));
            AppraiserKey = _Configuration.OperatorIdentifierMeasurementAttributeKey;
            PartKey = _Configuration.PartIdentifierMeasurementAttributeKey;
            SignificanceLevel = _Configuration.SignificanceLevel;

            // Both key views use the same measurement attribute collection from the lookup service
            // configuration.
            var attributes = _InspectionPlanLookupService.Configuration.MeasurementAttributes;
            // Separate views over the same source keep the part and appraiser selections
            // independent; a shared view would link their current item.
            PartMeasurementKeysView = new CollectionViewSource
                                      {
                                          Source = attributes,
                                          SortDescriptions = { new SortDescription(nameof(AbstractAttributeDefinition.Key), ListSortDirection.Ascending) }
                                      }.View;
            AppraiserMeasurementKeysView = new CollectionViewSource
                                           {
                                               Source = attributes,
                                               SortDescriptions = { new SortDescription(nameof(AbstractAttributeDefinition.Key), ListSortDirection.Ascending) }
                                           }.View;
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
            // Only keys and significance level are written back; the key views are for selection
            // only.
            _Configuration.OperatorIdentifierMeasurementAttributeKey = AppraiserKey;
            _Configuration.PartIdentifierMeasurementAttributeKey = PartKey;
            _Configuration.SignificanceLevel = SignificanceLevel;
        }
        #endregion
    }
}

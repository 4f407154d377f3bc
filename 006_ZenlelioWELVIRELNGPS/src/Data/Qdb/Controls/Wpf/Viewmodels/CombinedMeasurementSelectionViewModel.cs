/*
 * Assembles the measurement selection panel for one search criteria description out of child view
 * models, and ties their lifetime to its own. The constructor checks and stores the services,
 * builds the AMS selection and favourites view models, and subscribes to the search criteria
 * manager and the settings. It then creates the selection, special evaluations and aggregation
 * view models, picking the AMS variants when the model is an AmsSearchCriteriaDescription.
 * Notifications from the manager and the settings become change notifications for
 * IsSearchCriteriaForAllPages and IsAmsSelectionEnabled. Dispose removes both subscriptions and
 * cleans up the children.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class CombinedMeasurementSelectionViewModel : ViewModelBase<SearchCriteriaDescription>, IDisposable
    {
        /// <summary>
        /// This and the next field are set in CreateChildViewModels to either the AMS or the plain
        /// variant, hence the common base type.
        /// </summary>
        private ViewModelBase _AggregationMeasurementsViewModel;
        private ViewModelBase _MeasurementSelectionViewModel;
        
        /// <summary>
        /// Created only for AMS models, where it stands in for the model in all three AMS child
        /// view models; it stays null otherwise.
        /// </summary>
        private AmsSearchCriteriaDescriptionProxy _Proxy;
        private ISpecialEvaluationsViewModelBase _SpecialEvaluationsViewModel;

        /// <summary>
        /// May be null; it is passed on unchecked to the special evaluations view model.
        /// </summary>
        private readonly IAuditGradesService _AuditgradesService;

        private readonly bool _CanShowMeasurementGroups;
        private readonly bool _ConsiderSelectionOrder;

        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
        private readonly IPageSelectionService _PageSelectionService;
        private readonly ISearchCriteriaManager _SearchCriteriaManager;
        private readonly IMeasurementService _MeasurementService;
        private readonly ICategorySelectionService _CategorySelectionService;
        private readonly IMeasurementAccessService _MeasurementAccessService;
        
        private readonly QdbSelectionControlSettings _Settings;

        public CombinedMeasurementSelectionViewModel(SearchCriteriaDescription model,
                                                     IInspectionPlanService inspectionPlanService, IQualityDatabaseFactory qualityDatabaseFactory, IPageSelectionService pageSelectionService,
                                                     ISearchCriteriaManager searchCriteriaManager, IMeasurementService measurementService, IFavoriteManager favoriteManager,
                                                     ICategorySelectionService categorySelectionService, IMeasurementAccessService measurementAccessService,
                                                     QdbSelectionControlSettings settings, IAuditGradesService auditGradesService, IElementHighlightService elementHighlightService,
                                                     bool canShowMeasurementGroups, bool considerSelectionOrder = true)
            : base(model)
        {
            // The favourite manager is checked but not stored; it is only handed to the
            // FavoriteManagementViewModel below.
            if (favoriteManager == null)
            {
                throw new ArgumentNullException(nameof(favoriteManager));
            }

            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
            _PageSelectionService = pageSelectionService ?? throw new ArgumentNullException(nameof(pageSelectionService));
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _CategorySelectionService = categorySelectionService ?? throw new ArgumentNullException(nameof(categorySelectionService));
            // These three are not checked and may be null. IsAmsSelectionEnabled, the settings
            // subscription and Dispose allow for missing settings, and Dispose allows for a
            // missing access service.
            _MeasurementAccessService = measurementAccessService;
            _Settings = settings;
            _AuditgradesService = auditGradesService;

            _CanShowMeasurementGroups = canShowMeasurementGroups;
            _ConsiderSelectionOrder = considerSelectionOrder;

            // Both of these view models are built regardless of the model's runtime type.
            AmsSelectionViewModel = new AmsSelectionViewModel(_SearchCriteriaManager, _PageSelectionService, elementHighlightService);
            FavoriteManagementViewModel = new FavoriteManagementViewModel(favoriteManager, _PageSelectionService, _InspectionPlanService, _SearchCriteriaManager, true, false);

            // The manager keeps a reference to this instance through the handler until Dispose
            // removes it.
            searchCriteriaManager.PropertyChanged += SearchCriteriaManagerOnPropertyChanged;
            if (_Settings != null)
            {
                _Settings.PropertyChanged += SettingsOnPropertyChanged;
            }

            // This runs last because it reads the fields assigned above.
            CreateChildViewModels();
        }

        public FavoriteManagementViewModel FavoriteManagementViewModel { get; }

        /// <summary>
        /// Gets the different measurement selection view models
        /// which allow searching for measurements ignoring characteristic or using a aggregations.
        /// </summary>
        public ViewModelBase AggregationMeasurementsViewModel
        {
            get
            {
                return _AggregationMeasurementsViewModel;
            }

            private set
            {
                Set(ref _AggregationMeasurementsViewModel, value, nameof(AggregationMeasurementsViewModel));
            }
        }

        public AmsSelectionViewModel AmsSelectionViewModel { get; }

        public bool IsAmsSelectionEnabled
        {
            // Without settings, AMS selection stays off.
            get { return _Settings?.EnableAdvancedMeasurementSelection ?? false; }
        }

        private void SearchCriteriaManagerOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only mode changes matter; other manager properties are ignored.
            if (propertyChangedEventArgs.PropertyName == nameof(ISearchCriteriaManager.SearchCriteriaMode))
                {
                RaisePropertyChanged(nameof(IsSearchCriteriaForAllPages));
                }
        }

        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A change to any settings property re-raises IsAmsSelectionEnabled, so bindings read
            // it again.
            RaisePropertyChanged(nameof(IsAmsSelectionEnabled));
        }

        public bool IsSearchCriteriaForAllPages
        {
            get
            {
                // True only for UseGlobalSearchCriteriaOnly; every other mode gives false.
                return _SearchCriteriaManager.SearchCriteriaMode == SearchCriteriaMode.UseGlobalSearchCriteriaOnly;
            }
        }

        public ViewModelBase MeasurementSelectionViewModel
        {
            get
            {
                return _MeasurementSelectionViewModel;
            }

            private set
            {
                Set(ref _MeasurementSelectionViewModel, value, nameof(MeasurementSelectionViewModel));
            }
        }

        public ISpecialEvaluationsViewModelBase SpecialEvaluationsViewModel
        {
            get
            {
                return _SpecialEvaluationsViewModel;
            }

            private set
            {
                Set(ref _SpecialEvaluationsViewModel, value, nameof(SpecialEvaluationsViewModel));
            }
        }


        private void CreateChildViewModels()
        {
            // The runtime type of the model decides which family of child view models is built.
            if (Model is AmsSearchCriteriaDescription)
            {
                // The three AMS children share one proxy rather than the raw model.
                _Proxy = new AmsSearchCriteriaDescriptionProxy((AmsSearchCriteriaDescription) Model);

                MeasurementSelectionViewModel = new AmsMeasurementSelectionViewModel(_Proxy, _InspectionPlanService.InspectionPlanModel,
                                                                                     _MeasurementAccessService, _Settings, _ConsiderSelectionOrder);

                // The nested initializer sets CanShowMeasurementGroups on the GroupingViewModel
                // that the new object already holds; it does not replace that object.
                SpecialEvaluationsViewModel = new AmsSpecialEvaluationsViewModel(_Proxy, _InspectionPlanService,
                                                                                 _QualityDatabaseFactory, _PageSelectionService,
                                                                                 _CategorySelectionService, _MeasurementService,
                                                                                 _MeasurementAccessService, _AuditgradesService, _Settings)
                                              {
                                                  GroupingViewModel =
                                                  {
                                                      CanShowMeasurementGroups = _CanShowMeasurementGroups
                                                  }
                                              };

                AggregationMeasurementsViewModel = new AmsAggregationMeasurementsViewModel(_Proxy, _InspectionPlanService.InspectionPlanModel);
                
            }
            else
            {
                // The plain branch passes the model itself and creates no proxy, so _Proxy stays
                // null.
                MeasurementSelectionViewModel = new MeasurementSelectionViewModel(Model, _InspectionPlanService.InspectionPlanModel, _MeasurementAccessService, _Settings, true, false, true);

                SpecialEvaluationsViewModel = new SpecialEvaluationsViewModel(Model, _InspectionPlanService,
                                                                              _QualityDatabaseFactory, _PageSelectionService,
                                                                              _CategorySelectionService, _MeasurementService,
                                                                              _MeasurementAccessService, _AuditgradesService, _Settings)
                                              {
                                                  GroupingViewModel =
                                                  {
                                                      CanShowMeasurementGroups = _CanShowMeasurementGroups
                                                  }
                                              };

                AggregationMeasurementsViewModel = new AggregationMeasurementsViewModel(Model, _InspectionPlanService.InspectionPlanModel);
            }
        }

        #region IDisposable members

        public void Dispose()
        {
            // Removing the handlers lets the manager and the settings drop their references to
            // this instance.
            _SearchCriteriaManager.PropertyChanged -= SearchCriteriaManagerOnPropertyChanged;
            _MeasurementAccessService?.Cleanup();
            AmsSelectionViewModel.Dispose();

            FavoriteManagementViewModel.Dispose();
            // Both constructor branches assign these three fields, so they are used here without
            // null checks.
            _MeasurementSelectionViewModel.Cleanup();
            _SpecialEvaluationsViewModel.Cleanup();
            _AggregationMeasurementsViewModel.Cleanup();
            // Null outside the AMS branch. When present, it is disposed after the child view
            // models built on it have been cleaned up.
            _Proxy?.Dispose();
            if (_Settings != null)
            {
                _Settings.PropertyChanged -= SettingsOnPropertyChanged;
            }
        }

        #endregion
    }
}

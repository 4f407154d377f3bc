/*
 * Edits the special-evaluation parts of a search criteria model: showing measurements as
 * deviations (with reference measurements and tolerances), measurement grouping, assembly
 * analysis, audit grades and a CMM export. Property setters write straight into the model, raise
 * their own property changes and then call Model.RaiseChanged(this) so other listeners learn of
 * the edit. When the model is changed by someone else, ModelOnChanged rebuilds the grouping view
 * model from the model's settings and refreshes every binding. Dialogs, wizards and the reference
 * picker are shown by sending messages through the messenger. Every subscription made in the
 * constructor and in LoadGroupingSettings is removed again in Cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Basic ViewModel for special evaluations dialog used by different kinds of selection controls <see cref="IValueChoiceAndGroupingViewmodel">such as</see> the <see cref="QdbSelectionControl"/>.
    /// </summary>
    /// <typeparam name="T">Type of search criteria to be configured.</typeparam>
    public class SpecialEvaluationsViewModelBase<T> : ViewModelBase<T>, ISpecialEvaluationsViewModelBase, GalaSoft.MvvmLight.ICleanup where T : class, ISearchCriteriaDescription
    {
        #region member variables

        /// <summary>
        /// May be null; audit grades then report as disabled and their command does nothing.
        /// </summary>
        private readonly IAuditGradesService _AuditGradesService;
        private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IMeasurementService _MeasurementService;
        private readonly IPageSelectionService _PageSelectionService;
        private readonly ICategorySelectionService _CategorySelectionService;
        /// <summary>
        /// Created once in the constructor and reused as the reference-measurement picker; its
        /// selection changes are written back into ShowDeviationsSettings.ReferenceMeasurements.
        /// </summary>
        private readonly MeasurementTableViewModel _MeasurementTableViewModel;
        /// <summary>
        /// Not null-checked; the assembly analysis and audit grades commands return early without
        /// it, and the reference picker is then shown without being reinitialized.
        /// </summary>
        private readonly IMeasurementAccessService _MeasurementAccessService;
        /// <summary>
        /// Never null after construction, because the constructor falls back to a default instance.
        /// </summary>
        private readonly QdbSelectionControlSettings _Settings;

        /// <summary>
        /// Replaced on every LoadGroupingSettings call; the previous instance is cleaned up and
        /// unsubscribed before the new one is set.
        /// </summary>
        private MeasurementGroupingViewModel _GroupingViewModel;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecialEvaluationsViewModelBase{T}"/> class.
        /// </summary>
        /// <param name="model">Search criteria to be configured by this viewmodel.</param>
        /// <param name="qualityDatabaseFactory">Provider for <see cref="IQualityDataProvider"/>.</param>
        /// <param name="inspectionPlanService">Current <see cref="IInspectionPlanService"/>.</param>
        /// <param name="pageSelectionService">Current <see cref="IPageSelectionService"/>.</param>
        /// <param name="categorySelectionService">Current <see cref="ICategorySelectionService"/>.</param>
        /// <param name="measurementService">Current <see cref="IMeasurementService"/>.</param>
        /// <param name="measurementAccessService">Service providing access to measurement sample values.</param>
        /// <param name="auditGradesService">Service for working with associated audit grade plots.</param>
        /// <param name="settings">User settings that affect the QdbSelectionControl.</param>
        protected SpecialEvaluationsViewModelBase(
            T model,
            IQualityDatabaseFactory qualityDatabaseFactory,
            IInspectionPlanService inspectionPlanService,
            IPageSelectionService pageSelectionService,
            ICategorySelectionService categorySelectionService,
            IMeasurementService measurementService,
            IMeasurementAccessService measurementAccessService,
            IAuditGradesService auditGradesService,
            QdbSelectionControlSettings settings)
            : base(model)
        {
            if (inspectionPlanService == null)
                throw new ArgumentNullException(nameof(inspectionPlanService));

            // The constructor reads InspectionPlanModel and Configuration from this service right
            // away, so it must already be connected.
            if (!inspectionPlanService.IsConnected)
                throw new ArgumentException(
                    "The data provider does not have a valid inspection plan.",
                    nameof(inspectionPlanService));

            // A missing settings object is replaced by a default one with an empty
            // SimpleSelectionAttributes array.
            _Settings = settings ?? new QdbSelectionControlSettings(ViewModelBase.IsInDesignMode) { SimpleSelectionAttributes = new ushort[0] };
            _Settings.PropertyChanged += SettingsOnPropertyChanged;

            _QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
            _InspectionPlanService = inspectionPlanService;
            _PageSelectionService = pageSelectionService ?? throw new ArgumentNullException(nameof(pageSelectionService));
            _CategorySelectionService = categorySelectionService ?? throw new ArgumentNullException(nameof(categorySelectionService));
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            // The measurement access service and the audit grades service are optional and are
            // stored even when null.
            _MeasurementAccessService = measurementAccessService;
            _AuditGradesService = auditGradesService;

            _MeasurementTableViewModel = new MeasurementTableViewModel(_InspectionPlanService.InspectionPlanModel);
            _MeasurementTableViewModel.SelectedItemsChanged += MeasurementsTableViewModel_SelectedMeasurementsOnChanged;
            _PageSelectionService.PropertyChanged += PageSelectionService_PropertyChanged;

            var groupingAttributeDefinitionViewModels =
                GetGroupingAttributeDefinitionViewModels(_InspectionPlanService.Configuration);

            // This first grouping view model is built from empty SearchCriteriaSettings and is not
            // subscribed. It must exist before LoadModel runs, because LoadGroupingSettings calls
            // Cleanup on the current instance before replacing it with one built from the model.
            GroupingViewModel = new MeasurementGroupingViewModel(new SearchCriteriaSettings(),
                _PageSelectionService,
                _CategorySelectionService,
                groupingAttributeDefinitionViewModels);

            // The model is loaded before Model.Changed is subscribed, so loading does not re-enter
            // ModelOnChanged.
            LoadModel();
            Model.Changed += ModelOnChanged;
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets a value indicating whether special evaluations are applicable for this measurement type.
        /// </summary>
        public bool SpecialEvaluationsApplicable => !Model.AggregationMeasurementsSettings.IsActive;
        #endregion

        #region methods
        /// <summary>
        /// Whether audit grades are available depends on the selected page, so any property change
        /// of the page selection service re-evaluates IsAuditGradesEnabled.
        /// </summary>
        private void PageSelectionService_PropertyChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsAuditGradesEnabled));
        }

        /// <summary>
        /// Gets the attribute definition view models for grouping.
        /// </summary>
        private static AttributeDefinitionViewModel[] GetGroupingAttributeDefinitionViewModels(Configuration configuration)
        {
            // Without a configuration, grouping is offered no attributes at all.
            if (configuration == null)
                return new AttributeDefinitionViewModel[0];

            var blackListedKeys = GetFilteredDefinitions();

            // Only value and measurement attributes can be grouped by, and the keys from
            // GetFilteredDefinitions are excluded.
            var supportedEntityTypes = new HashSet<Entity> { Entity.Value, Entity.Measurement };

            var attributeDefinitionMap = configuration.GetVisibleAttributeDefinitionsForEntityTypes(supportedEntityTypes, blackListedKeys);

            return attributeDefinitionMap
                .Select(kvp => new AttributeDefinitionViewModel(kvp.Key, kvp.Value))
                .ToArray();
        }

        /// <summary>
        /// The excluded keys are the three fixed keys below plus all well-known aggregated value
        /// keys.
        /// </summary>
        private static ushort[] GetFilteredDefinitions()
        {
            // Black listed definitions
            var filteredDefinitions = new List<ushort> { 100, 101, 1 };

            filteredDefinitions.AddRange(WellKnownKeys.Value.AggregatedValueKeys);

            return filteredDefinitions.ToArray();
        }

        private AssemblyAnalysisWizard CreateAssemblyAnalysisWizard()
        {
            // The wizard gets a second, parts-only inspection plan model on the same connection as
            // the current service, with a login handler that works through the messenger, as well
            // as the current service itself.
            var privilegedInspectionPlanService = new PartsOnlyInspectionPlanModel(_QualityDatabaseFactory);
            privilegedInspectionPlanService.Connect(_InspectionPlanService.Connection, LoginRequestHandlerFactory.CreateFromMessenger(Messenger, null));

            return new AssemblyAnalysisWizard(privilegedInspectionPlanService, _InspectionPlanService);
        }

        private void LoadModel()
        {
            LoadGroupingSettings(Model);
            // An empty property name tells WPF bindings that every property may have changed.
            RaisePropertyChanged(string.Empty);
        }

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public ICommand ClearAssemblyAnalysisCommand => new RelayCommand(ExecuteClearAssemblyAnalysis);

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public ICommand CmmExportCommand => new RelayCommand(ExecuteCmmExportCommand);

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public ICommand ConfigureAssemblyAnalysisCommand => new RelayCommand(ExecuteConfigureAssemblyAnalysis);

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public ICommand ConfigureAuditGradesCommand => new RelayCommand(ExecuteConfigureAuditGradesCommand);

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public ICommand SelectReferenceMeasurementCommand => new RelayCommand(ExecuteSelectReferenceMeasurement, () => _MeasurementTableViewModel != null);

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public virtual bool CanOverrideSettings => false;

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public MeasurementGroupingViewModel GroupingViewModel
        {
            get => _GroupingViewModel;
            // The private setter raises a change notification so views rebind to the replacement
            // created in LoadGroupingSettings.
            private set => Set(ref _GroupingViewModel, value, nameof(GroupingViewModel));
        }

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public bool HasReferenceMeasurementSelected => Model.ShowDeviationsSettings.HasReferenceMeasurements;

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public bool IsAssemblyAnalysisDefined => Model.AssemblyAnalysis != null;

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public bool IsAuditGradesEnabled => _AuditGradesService != null && _AuditGradesService.HasAuditPlotsOnPage(_PageSelectionService.SelectedPage);

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public bool IsEnabled => Settings != null && (Settings.EnableShowDeviations || Settings.EnableGrouping || !Settings.DisableSpecialEvaluations);

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public virtual bool IsInheritingGrouping => false;

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public virtual bool IsInheritingShowDeviations => false;

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public bool IsMeasurementAsDeviationEnabled
        {
            get => Model.ShowDeviationsSettings.IsActive;
            set
            {
                // Setting the current value again does nothing and raises no events.
                if (value.Equals(Model.ShowDeviationsSettings.IsActive))
                    return;

                Model.ShowDeviationsSettings.IsActive = value;

                // In reference-measurement mode the references follow the flag. Example: the flag
                // is off and no references exist; setting it to true stores IsActive = true and
                // opens the picker. Setting it to false while references exist clears them.
                if (SelectedDeviationsMode == ShowDeviationsMode.DeviationFromReferenceMeasurement)
                {
                    if (value && !HasReferenceMeasurementSelected)
                    {
                        // This only requests the picker view; the chosen references arrive later
                        // through MeasurementsTableViewModel_SelectedMeasurementsOnChanged.
                        ExecuteSelectReferenceMeasurement();
                    }
                    else if (!value && HasReferenceMeasurementSelected)
                    {
                        Model.ShowDeviationsSettings.ReferenceMeasurements = null;
                        RaisePropertyChanged("HasReferenceMeasurementSelected");
                        RaisePropertyChanged("SelectedReferenceMeasurementsCount");
                        RaisePropertyChanged("IsMeasurementAsDeviationEnabled");
                    }
                }

                RaisePropertyChanged(("IsMeasurementAsDeviationEnabled"));
                // Model listeners are told of the change with this instance as the sender, which
                // ModelOnChanged ignores.
                Model.RaiseChanged(this);
            }
        }

        /// <summary>
        /// Gets the current MVVM messenger instance.
        /// </summary>
        public IMessenger Messenger => MessengerInstance;

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public ShowDeviationsMode SelectedDeviationsMode
        {
            get => Model.ShowDeviationsSettings.ShowDeviationsMode;
            set
            {
                // Setting the current mode again does nothing.
                if (Equals(value, Model.ShowDeviationsSettings.ShowDeviationsMode))
                    return;

                Model.ShowDeviationsSettings.ShowDeviationsMode = value;
                RaisePropertyChanged(nameof(SelectedDeviationsMode));
                // Whether references count as selected, and how many, depends on the mode, so both
                // are refreshed along with the mode.
                RaisePropertyChanged(nameof(HasReferenceMeasurementSelected));
                RaisePropertyChanged(nameof(SelectedReferenceMeasurementsCount));

                // Choosing a mode always turns deviations on. Example: switching to
                // DeviationFromReferenceMeasurement while deviations are off and no references
                // exist goes through the flag's setter, which opens the reference picker.
                if (!IsMeasurementAsDeviationEnabled)
                {
                    IsMeasurementAsDeviationEnabled = true;
                    // no need to raise seconds property change here, since IsMeasurementAsDeviationEnabled's setter will do that already
                }
                else
                {
                    RaisePropertyChanged(nameof(IsMeasurementAsDeviationEnabled));
                    Model.RaiseChanged(this);
                }
            }
        }

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public double? RefMeasurementLowerTolerance
        {
            get => Model.ShowDeviationsSettings.LowerReferenceTolerance;
            set
            {
                // Equals on the nullable values treats two nulls as equal, so clearing an already
                // empty tolerance raises nothing.
                if (Equals(value, RefMeasurementLowerTolerance))
                    return;

                Model.ShowDeviationsSettings.LowerReferenceTolerance = value;
                RaisePropertyChanged(nameof(RefMeasurementLowerTolerance));
                Model.RaiseChanged(this);
            }
        }

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public double? RefMeasurementUpperTolerance
        {
            get => Model.ShowDeviationsSettings.UpperReferenceTolerance;
            set
            {
                if (Equals(value, RefMeasurementUpperTolerance))
                    return;

                // Same rules as the lower tolerance: no-op on an equal value, otherwise store it,
                // notify, then raise the model change.
                Model.ShowDeviationsSettings.UpperReferenceTolerance = value;
                RaisePropertyChanged(nameof(RefMeasurementUpperTolerance));
                Model.RaiseChanged(this);
            }
        }

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public int SelectedReferenceMeasurementsCount => Model.ShowDeviationsSettings.ReferenceMeasurements?.Length ?? 0;

        /// <inheritdoc cref="ISpecialEvaluationsViewModelBase" />
        public QdbSelectionControlSettings Settings => _Settings;

        /// <summary>
        /// Gets the assembly analysis description.
        /// </summary>
        public string AssemblyAnalysisDescription => IsAssemblyAnalysisDefined
            ? AssemblyAnalysisWizard.CreateValueText(_InspectionPlanService, Model)
            : string.Empty;

        /// <inheritdoc/>
        public override void Cleanup()
        {
            // After the base cleanup, the grouping view model is cleaned up and detached, then
            // every handler subscribed in the constructor is removed.
            base.Cleanup();

            GroupingViewModel.Cleanup();
            GroupingViewModel.Model.Changed -= ModelOnChanged;

            Model.Changed -= ModelOnChanged;
            _Settings.PropertyChanged -= SettingsOnPropertyChanged;
            _PageSelectionService.PropertyChanged -= PageSelectionService_PropertyChanged;

            // The table view model is unhooked before it is disposed.
            if (_MeasurementTableViewModel != null)
            {
                _MeasurementTableViewModel.SelectedItemsChanged -= MeasurementsTableViewModel_SelectedMeasurementsOnChanged;
                _MeasurementTableViewModel.Dispose();
            }
        }

        private void ExecuteClearAssemblyAnalysis()
        {
            // Model listeners are told first, then the two bindings that depend on
            // AssemblyAnalysis.
            Model.AssemblyAnalysis = null;
            Model.RaiseChanged(this);
            RaisePropertyChanged("IsAssemblyAnalysisDefined");
            RaisePropertyChanged("AssemblyAnalysisDescription");
        }

        private void ExecuteCmmExportCommand()
        {
            try
            {
                // The export covers all pages of the selected page's report; with no page
                // selected, nothing happens.
                var selectedPages = _PageSelectionService.SelectedPage?.Report.Pages.ToArray();

                if (selectedPages == null)
                    return;

                // The dialog is disposed as soon as Send returns.
                using (var dialog = new ValviviaCmmInlineExportDialog(_InspectionPlanService, _MeasurementService, selectedPages)
                {
                    StartPosition = FormStartPosition.CenterParent
                })
                {
                    MessengerInstance.Send(new ShowWindowsFormMessage(this, dialog, (form, result) =>
                    {
                        // no afterwork needed, this is a dialog
                    }));
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the dialog is reported as an error message
                // box sent through the messenger.
                MessengerInstance.Send(new DialogMessage(this, ex.Message, _ => { }) { Button = System.Windows.MessageBoxButton.OK, Icon = System.Windows.MessageBoxImage.Error });
            }
        }

        private void ExecuteConfigureAssemblyAnalysis()
        {
            try
            {
                // Without measurement access, no sample values can be loaded, so the wizard is not
                // opened.
                if (_MeasurementAccessService == null)
                    return;

                using (var wizard = CreateAssemblyAnalysisWizard())
                {
                    // When the model names no effective primary measurement key, key 53 is used.
                    var primaryMeasurementKey = Model.GetEffectivePrimaryMeasurementKey() ?? (ushort)53;
                    // The wizard gets a delegate to load sample values through the access service,
                    // the model itself, the primary key, and a per-key sort mode lookup from
                    // Settings.
                    wizard.Initialize((def, rootPart) => _MeasurementAccessService.GetSampleValuesAsync(def, rootPart, true), Model, primaryMeasurementKey,
                        key => Settings.GetSampleValuesSortMode(key));

                    wizard.StartPosition = FormStartPosition.CenterParent;

                    MessengerInstance.Send(new ShowWindowsFormMessage(this, wizard, (form, result) =>
                    {
                        // The wizard was handed the model, so every binding is refreshed once it
                        // closes.
                        RaisePropertyChanged(string.Empty);
                    }));
                }
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new DialogMessage(this, ex.Message, _ => { }) { Button = System.Windows.MessageBoxButton.OK, Icon = System.Windows.MessageBoxImage.Error });
            }
        }

        private void ExecuteConfigureAuditGradesCommand()
        {
            // Returns silently when any of the three services is missing.
            if (_AuditGradesService == null || _MeasurementAccessService == null || _InspectionPlanService == null)
                return;

            // The search criteria are built from the model, the inspection plan model and the last
            // measurement time read for the model.
            var lastMeasurementDate = _MeasurementAccessService.GetLastMeasurementTime(Model);
            var searchCriteria = Model.ToMeasurementSearchCriteria(_InspectionPlanService.InspectionPlanModel, lastMeasurementDate);
            _AuditGradesService.ShowAuditGradesWizard(_MeasurementAccessService.MeasurementAccessHandler, searchCriteria);
        }

        private void ExecuteSelectReferenceMeasurement()
        {
            if (_MeasurementAccessService != null)
            {
                // The table is connected to the access handler, and the current references are
                // preselected between Deactivate and Activate.
                _MeasurementTableViewModel.Initialize(_MeasurementAccessService.MeasurementAccessHandler);
                _MeasurementTableViewModel.Deactivate();
                _MeasurementTableViewModel.SelectMeasurements(Model.ShowDeviationsSettings.ReferenceMeasurements);
                _MeasurementTableViewModel.Activate();
            }

            // The picker is requested as a view through the messenger even when the table was not
            // reinitialized.
            MessengerInstance.Send(new RequestViewMessage(this, _MeasurementTableViewModel));
        }

        /// <summary>
        /// Loads the grouping settings from the model!
        /// </summary>
        protected void LoadGroupingSettings(T model)
        {
            var groupingAttributeDefinitionViewModels =
                GetGroupingAttributeDefinitionViewModels(_InspectionPlanService.Configuration);

            // The old grouping view model is cleaned up and unsubscribed so it can no longer reach
            // ModelOnChanged after it is replaced.
            GroupingViewModel.Cleanup();
            GroupingViewModel.Model.Changed -= ModelOnChanged;

            GroupingViewModel = new MeasurementGroupingViewModel(model.Settings, _PageSelectionService,
                _CategorySelectionService, groupingAttributeDefinitionViewModels);

            // Edits made in the new grouping view model reach ModelOnChanged, which skips those
            // raised by GroupingViewModel itself.
            GroupingViewModel.Model.Changed += ModelOnChanged;
        }

        private void MeasurementsTableViewModel_SelectedMeasurementsOnChanged(object sender, EventArgs e)
        {
            // The picker's selection becomes the reference set, and deviations are switched on
            // exactly when references are then reported. This does not reopen the picker: setting
            // true with references present, or false with none, skips both branches of the flag's
            // setter.
            Model.ShowDeviationsSettings.ReferenceMeasurements = _MeasurementTableViewModel.SelectedMeasurements;
            IsMeasurementAsDeviationEnabled = HasReferenceMeasurementSelected;

            RaisePropertyChanged("HasReferenceMeasurementSelected");
            RaisePropertyChanged("SelectedReferenceMeasurementsCount");
            RaisePropertyChanged("IsMeasurementAsDeviationEnabled");
            Model.RaiseChanged(this);
        }

        private void ModelOnChanged(object sender, Zenlelio.WELVIREL.Globals.ChangeRaisedEventArgs eventArgs)
        {
            // Changes raised by this instance or by the current grouping view model are already
            // reflected here, so only outside changes cause a reload.
            if (eventArgs.RaisedBy == this || eventArgs.RaisedBy == GroupingViewModel)
                return;

            // An outside change may have replaced the model's settings, so grouping is rebuilt
            // from them and all bindings are refreshed.
            LoadGroupingSettings(Model);
            RaisePropertyChanged(string.Empty);
        }

        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsEnabled is computed from Settings, so both are raised on any settings change.
            RaisePropertyChanged("Settings");
            RaisePropertyChanged("IsEnabled");
        }
        #endregion
    }
}

/*
 * Drives the CAD deviation analysis element on screen and exposes a State the view binds to. It
 * owns a CadEditorViewModel, a mesh model repository, and the data set selection with its two
 * statistics view models. NavigateTo subscribes to the model's Changed event and creates the
 * editor once, and NavigateFrom tears all of it down. Model changes arrive throttled on the
 * dispatcher and are routed by property name to reload CAD data, clear errors, start pending
 * loads, or sync tolerance and data type. Choices made in the view models are written to the model
 * and come back here through that same Changed path.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis.ViewModels
{
   using System;
   using System.Linq;
   using System.Reactive;
   using System.Reactive.Linq;
   using System.Text;
   using System.Threading.Tasks;
   using System.Windows.Input;

   using GalaSoft.MvvmLight.CommandWpf;

   using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels;
   using Zenlelio.WELVIREL.PiWeb.Common.Localization;
   using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
   using Zenlelio.WELVIREL.PiWeb.Meshmodels;
   using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
   using Zenlelio.WELVIREL.PiWeb.MeshModel;
   using Zenlelio.WELVIREL.PiWeb.UI;
   using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
   using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
   using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
   using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
   using static Zenlelio.WELVIREL.PiWeb.UI.Util.ReactiveExtensions;

   using Zenlelio.DortaRa.SimpleX.Extensions;

   using CadDeviationAnalysisElementModel = CadDeviationAnalysisElement;
   using ColorScale = Zenlelio.WELVIREL.PiWeb.MeshModel.ColorScale;
   using ImageSource = System.Windows.Media.ImageSource;

   /// <summary>
   /// Also acts as the ICadStatisticsCalculator passed to MeshModelDataSetSelectionViewModel,
   /// forwarding requests to the element model.
   /// </summary>
   internal class CadDeviationAnalysisElementViewModel
      : InteractiveElementViewModelBase<CadDeviationAnalysisElement>, ICadStatisticsCalculator
   {
      /// <summary>
      /// Taken from the model once in the constructor. It adapts the color scale to the selected
      /// data's unit and keeps a cache that DataSetSelectionOnSelectionChanged resets.
      /// </summary>
      readonly DisplayValueUnitConverter _DisplayValueUnitConverter;
      MeshModelRepository _Repository;
      MeshModelDataSetSelectionViewModel _MeshModelDataSetSelectionViewModel;
      MeshModelStatisticsTooltipViewModel _MeshModelStatisticsTooltipViewModel;
      /// <summary>
      /// The current data set selection on the CAD model. It is null until
      /// BuildDataSetSelectionAndViewModels runs, and null again after
      /// ClearDataSetSelectionAndViewModels.
      /// </summary>
      DataSetSelection _DataSetSelection;
      ColorScale _ColorScale;
      string _ErrorMessage;

      public CadDeviationAnalysisElementViewModel(CadDeviationAnalysisElement model)
         : base(model)
      {
         _DisplayValueUnitConverter = model.DisplayValueUnitConverter;

         // GetState reads TaskViewModel.IsInProgress, so any change on the task view model is
         // reported as a State change.
         this.TaskViewModel.PropertyChanged += (sender, args) =>
         {
            RaisePropertyChanged(nameof(this.State));
         };
      }

      public TaskViewModel TaskViewModel { get; } = new TaskViewModel();

      public NotificationCollection Notifications { get; } = new NotificationCollection();

      /// <summary>
      /// A new RelayCommand is built on every read, and it can execute only while the model reports
      /// pending CAD data.
      /// </summary>
      public ICommand LoadPendingCadDataCommand => new RelayCommand(
         this.ExecuteLoadPendingCadData,
         () => this.Model.HasPendingCadData);

      public IMessenger Messenger => base.MessengerInstance;

      public CadEditorViewModel CadEditorViewModel
      {
         get { return _CadEditorViewModel; }
         private set { Set(ref _CadEditorViewModel, value); }
      }

      public bool IsInteractive => this.Model.Enabled;

      public ColorScale ColorScale
      {
         get
         {
            if (_ColorScale == null)
            {
               _ColorScale = _DisplayValueUnitConverter.AdjustColorScaleToUnit(
                  _DataSetSelection?.SelectedDataSet?.ColorScale,
                  _DataSetSelection?.SelectedDataSet?.Data.Entry.Unit);
            }

            return _ColorScale;
         }
      }

      public bool ShowColorScale => this.Model.ShowColorScale;

      public bool ShowDescription => this.Model.ShowDescription;

      public CadModelState State => GetState();

      public string PendingMessage => this.Model.PendingCadDataMessage;

      public bool ShowControls => this.Model.ShowControls;

      public MeshModelDataSetSelectionViewModel MeshModelDataSetSelectionViewModel
      {
         get => this._MeshModelDataSetSelectionViewModel;
         private set => Set(ref _MeshModelDataSetSelectionViewModel, value);
      }

      public MeshModelStatisticsTooltipViewModel MeshModelStatisticsTooltipViewModel
      {
         get => this._MeshModelStatisticsTooltipViewModel;
         private set => Set(ref _MeshModelStatisticsTooltipViewModel, value);
      }

      public string DataSetDisplayName
      {
         get
         {
            if (_DataSetSelection?.SelectedDataSet == null)
            {
               return ResourceHelper.Get<CadDeviationAnalysisElementViewModel>("DefaultCadModel");
            }

            return WellKnownDataTypes.GetDescription(_DataSetSelection.SelectedDataType);
         }
      }

      public string ErrorMessage
      {
         get => _ErrorMessage;

         private set
         {
            // Set returns true only when the value really changes, and only then is State raised,
            // because GetState checks ErrorMessage.
            if (Set(ref _ErrorMessage, value))
            {
               RaisePropertyChanged(nameof(this.State));
            }
         }
      }

      #region State Stuff

      /// <summary>
      /// Checks run in priority order and the first match wins: a running task beats an error, an
      /// error beats pending data, and pending data beats a loaded model. Example: a load in
      /// progress with a stale ErrorMessage still gives Loading.
      /// </summary>
      CadModelState GetState()
      {
         if (this.TaskViewModel.IsInProgress)
         {
            return CadModelState.Loading;
         }

         if (this.ErrorMessage != null)
         {
            return CadModelState.Error;
         }

         if (this.Model.HasPendingCadData)
         {
            return CadModelState.Pending;
         }

         if (this.Model.CadModel != null)
         {
            return CadModelState.Loaded;
         }

         return CadModelState.Empty;
      }

      #endregion State Stuff

      #region Loading Pending Data

      /// <summary>
      /// Runs the model's pending load inside TaskViewModel, which drives the Loading state and the
      /// progress text. As an async void method it catches every exception itself and turns it into
      /// ErrorMessage.
      /// </summary>
      async void ExecuteLoadPendingCadData()
      {
         try
         {
            await this.TaskViewModel.Run(
               async (n, ct) =>
               {
                  using (var progress = new ProgressNotifierAdapter(n))
                     await this.Model.LoadPendingCadDataAsync(progress, ct);
               },
               ResourceHelper.Get<CadDeviationAnalysisElementViewModel>("AnalysingDeviationData"));
         }
         catch (ModelValueMergeException exception)
         {
            // On a merge failure, the message lists the names of the models the exception carries,
            // one bullet line each, under the localized heading.
            var validModels = exception.Models;

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(ResourceHelper.Get<CadDeviationAnalysisElementViewModel>("ModelLoadError"));
            builder.AppendLine();

            foreach (var validModel in validModels)
            {
               builder.AppendLine("▪  " + validModel.Metadata.Name);
            }

            ShowError(builder.ToString());
         }
         catch (Exception exception)
         {
            ShowError(exception.Message);
         }
      }

      void ShowError(string errorMessage)
      {
         ErrorMessage = errorMessage;
      }

      void ClearError()
      {
         ErrorMessage = null;
      }

      #endregion Loading Pending Data

      #region Data Set Selection

      DataSetSelection BuildDataSetSelection(MeshModelPart cadModel, DataSetSelection oldDataSetSelection)
      {
         // This is the data type to keep: the previous selection's type, or on the first build the
         // model's SelectedDataType converted to its string form.
         var oldDataType = oldDataSetSelection?.SelectedDataSet?.DataType ?? StatisticsDataTypeConverter.ConvertToString(this.Model.SelectedDataType);

         var oldDataIndex = oldDataSetSelection?.SelectedDataSet?.Index ?? 0;
         var dataSetSelection = new DataSetSelection(cadModel, this.Model, this.Model, oldDataIndex);

         // Example: the old type was a mean and the new CAD model has no mean but has deviation
         // data, so the selection switches to "deviation". With neither, the constructor's choice
         // stays.
         if (dataSetSelection.HasDataType(oldDataType))
         {
            dataSetSelection.SelectedDataType = oldDataType;
         }
         else if (dataSetSelection.HasAnyDeviation)
         {
            dataSetSelection.SelectedDataType = "deviation";
         }

         return dataSetSelection;
      }

      /// <summary>
      /// Does nothing when there is no selection or no data set for the type, so the view keeps its
      /// current data set.
      /// </summary>
      void SelectDataType(StatisticsDataType dataType)
      {
         MeshModelDataSet dataSet = _DataSetSelection?.GetDataSet(StatisticsDataTypeConverter.ConvertToString(dataType));
         if (dataSet != null)
         {
            this.MeshModelDataSetSelectionViewModel?.SelectDataSet(dataSet);
         }
      }

      void BuildDataSetSelectionAndViewModels(MeshModelPart cadModel)
      {
         // Captured before clearing, because ClearDataSetSelectionAndViewModels sets
         // _DataSetSelection to null, which would lose the old type and index.
         var oldDataSetSelection = _DataSetSelection;

         ClearDataSetSelectionAndViewModels();

         var dataSetSelection = BuildDataSetSelection(cadModel, oldDataSetSelection);
         dataSetSelection.SelectionChanged += this.DataSetSelectionOnSelectionChanged;


         UpdateSelectedDataSetOnMeshModelViewModel(dataSetSelection.SelectedDataSet);

         // Reads CadEditorViewModel.SceneViewModel, so this must run only after Initialize has
         // created the editor.
         this.MeshModelDataSetSelectionViewModel = new MeshModelDataSetSelectionViewModel(dataSetSelection, this, _Repository, CadEditorViewModel.SceneViewModel, base.Model.DefaultTolerance, null);
         this.MeshModelDataSetSelectionViewModel.PropertyChanged += this.MeshModelStatisticsControlViewModelOnPropertyChanged;

         // The tooltip starts with the selection view model's IsTooltipActive, and later changes
         // are copied over by the PropertyChanged handler.
         this.MeshModelStatisticsTooltipViewModel = new MeshModelStatisticsTooltipViewModel(dataSetSelection, _Repository, CadEditorViewModel.SceneViewModel, _DisplayValueUnitConverter.DisplayUnitValueHandler) { IsActive = this.MeshModelDataSetSelectionViewModel.IsTooltipActive };

         _DataSetSelection = dataSetSelection;
      }

      /// <summary>
      /// Both event handlers are unhooked before the objects are dropped, so a discarded selection
      /// or view model no longer calls back into this instance. The selection view model is cleaned
      /// up and the tooltip view model is disposed.
      /// </summary>
      void ClearDataSetSelectionAndViewModels()
      {
         if (_DataSetSelection != null)
         {
            _DataSetSelection.SelectionChanged -= this.DataSetSelectionOnSelectionChanged;
            _DataSetSelection = null;
         }

         if (this.MeshModelDataSetSelectionViewModel != null)
         {
            this.MeshModelDataSetSelectionViewModel.Cleanup();
            this.MeshModelDataSetSelectionViewModel.PropertyChanged -= this.MeshModelStatisticsControlViewModelOnPropertyChanged;

            this.MeshModelDataSetSelectionViewModel = null;
         }

         if (this.MeshModelStatisticsTooltipViewModel != null)
         {
            this.MeshModelStatisticsTooltipViewModel.Dispose();
            this.MeshModelStatisticsTooltipViewModel = null;
         }
      }

      void MeshModelStatisticsControlViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
      {
         // The selection view model is subscribed before the tooltip view model is assigned, so
         // events in that gap, or after clearing, are ignored.
         if (this.MeshModelDataSetSelectionViewModel == null || this.MeshModelStatisticsTooltipViewModel == null)
         {
            return;
         }

         switch (args.PropertyName)
         {
            case nameof(MeshModelDataSetSelectionViewModel.IsTooltipActive):
               this.MeshModelStatisticsTooltipViewModel.IsActive = this.MeshModelDataSetSelectionViewModel.IsTooltipActive;
               return;

            // The new tolerance is written to the model. Its Changed event comes back as
            // DefaultTolerance, and ModelOnChanged then writes Model.GetTolerance() back to this
            // view model.
            case nameof(MeshModelDataSetSelectionViewModel.StatisticsTolerance):
               this.Model.DefaultTolerance = this.MeshModelDataSetSelectionViewModel.StatisticsTolerance;
               return;

            case nameof(MeshModelDataSetSelectionViewModel.SelectedDataSetViewModel):
            {
               if (!ViewModelBase.IsInDesignMode)
               {
                  if (this.MeshModelDataSetSelectionViewModel?.SelectedDataSetViewModel != null)
                  {
                     // The chosen data set's type string is converted to StatisticsDataType and
                     // stored on the model. It returns later as SelectedDataType and leads to a
                     // SelectDataType call.
                     this.Model.SelectedDataType = StatisticsDataTypeConverter.ConvertToDataType(
                        this.MeshModelDataSetSelectionViewModel.SelectedDataSetViewModel.Model.DataType);
                  }
               }

               return;
            }
         }
      }

      void DataSetSelectionOnSelectionChanged(object sender, EventArgs eventArgs)
      {
         DataSetSelection dataSetSelection = (DataSetSelection)sender;
         UpdateSelectedDataSetOnMeshModelViewModel(dataSetSelection.SelectedDataSet);

         // all data including colorscale changed, clear cache:
         this._DisplayValueUnitConverter.ResetCache();
         // Nulling the field makes the next ColorScale read rebuild it for the new data set and
         // unit.
         _ColorScale = null;

         RaisePropertyChanged(nameof(this.ColorScale));
         RaisePropertyChanged(nameof(this.DataSetDisplayName));
      }

      void UpdateSelectedDataSetOnMeshModelViewModel(MeshModelDataSet dataSet)
      {
         // Looks up the mesh view model for the element's current CAD model. If the lookup yields
         // null, the data set is not applied.
         var meshModelViewModel = GetMeshModelViewModel(base.Model.CadModel);

         if (meshModelViewModel != null)
         {
            meshModelViewModel.SelectedDataSet = dataSet;
         }
      }

      #endregion Data Set Selection

      #region Model Changed Handling

      void ModelOnChangedInternal(string[] propertyNames)
      {
         // Receives one batch of property names from the throttled subscription and handles each
         // in order. The thumbnail is re-rendered at most once per batch, after all names are
         // processed, and only if CadEditorConfiguration was among them.
         bool shouldUpdateScreenshot = false;

         foreach (var propertyName in propertyNames)
         {
            ModelOnChanged(propertyName);

            if (propertyName.Equals(nameof(CadDeviationAnalysisElementModel.CadEditorConfiguration)))
            {
               shouldUpdateScreenshot = true;
            }
         }

         RaisePropertyChanged(string.Empty);

         if (shouldUpdateScreenshot)
         {
            base.Model.Thumbnail = CreateScreenshot();
         }
      }

      void ModelOnChanged(string propertyName)
      {
         switch (propertyName)
         {
            case nameof(CadDeviationAnalysisElementModel.Enabled):
               // If the element is disabled while the editor holds unapplied edits, those edits
               // are written to the element first.
               if (!base.Model.Enabled && CadEditorViewModel.IsDirty)
               {
                  CadEditorViewModel.ApplyChangesToElement();
               }
               break;

            case nameof(CadDeviationAnalysisElementModel.CadModel):
            case nameof(CadDeviationAnalysisElementModel.ColorDistribution):
            case nameof(CadDeviationAnalysisElementModel.DevationColorScheme):
               // A new CAD model or a changed color setting reloads the editor and rebuilds the
               // selection, then drops any earlier error.
               LoadCadData();
               ClearError();
               break;

            case nameof(CadDeviationAnalysisElementModel.HasPendingCadData):
               ClearError();
               break;

            case nameof(CadDeviationAnalysisElementModel.AutoLoadPendingCadData):
               if (base.Model.HasPendingCadData && base.Model.AutoLoadPendingCadData)
               {
                  this.ExecuteLoadPendingCadData();
               }
               break;

            case nameof(CadDeviationAnalysisElementModel.CadEditorConfiguration):
               this.CadEditorViewModel?.ApplyViewConfiguration();
               break;

            case nameof(CadDeviationAnalysisElementModel.DefaultTolerance):
               if (this.MeshModelDataSetSelectionViewModel != null)
               {
                  this.MeshModelDataSetSelectionViewModel.StatisticsTolerance = base.Model.GetTolerance();
               }
               break;

            case nameof(CadDeviationAnalysisElementModel.SelectedDataType):
               this.SelectDataType(base.Model.SelectedDataType);
               break;
         }

         RaisePropertyChanged(string.Empty);
      }

      void LoadCadData()
      {
         // The editor exists only between NavigateTo and NavigateFrom, so model changes outside
         // that span load nothing.
         if (this.CadEditorViewModel == null)
         {
            return;
         }

         CadEditorViewModel.LoadCadData();

         if (base.Model.AutoResetView)
         {
            CadEditorViewModel.ResetView();
         }

         // With a CAD model, the selection is rebuilt and keeps the prior data type and index
         // where it can. Without one, the selection and its view models are removed.
         if (base.Model.CadModel != null)
         {
            BuildDataSetSelectionAndViewModels(base.Model.CadModel);
         }
         else
         {
            ClearDataSetSelectionAndViewModels();
         }
      }

      #endregion Model Changed Handling

      MeshModelViewModel GetMeshModelViewModel(MeshModelPart part)
      {
         return _Repository[part.Metadata.Guid];
      }

      ImageSource CreateScreenshot()
      {
         // Returns null when there is no editor or it has no CAD data. Otherwise it renders the
         // scene on a transparent background at the viewport's size.
         if (this.CadEditorViewModel?.HasCadData == true)
         {
            return RenderServiceProvider.Provider.RenderService.TakeScreenShot(
                  CadEditorViewModel.SceneViewModel,
                  System.Windows.Media.Colors.Transparent,
                  SimpleXTools.Size(CadEditorViewModel.SceneViewModel.ViewState.ViewPort)).BitmapSource;
         }

         return null;
      }

      #region INavigationHandler

      public override bool NavigateTo()
      {
         // Any earlier subscription is disposed first, so repeated NavigateTo calls do not stack
         // subscriptions.
         _ModelChangedSubscription?.Dispose();
         _ModelChangedSubscription = CreateModelChangedSubscription();

         if (this.CadEditorViewModel == null)
         {
            Initialize();
         }

         return true;
      }

      /// <summary>
      /// Stops model notifications first, then removes the selection view models, then cleans up
      /// and drops the editor so the next NavigateTo initializes again.
      /// </summary>
      public override bool NavigateFrom(bool closing)
      {
         _ModelChangedSubscription?.Dispose();

         ClearDataSetSelectionAndViewModels();
         this.CadEditorViewModel.Cleanup();
         this.CadEditorViewModel = null;

         return true;
      }

      #endregion INavigationHandler

      #region private Helper

      IDisposable _ModelChangedSubscription;

      CadEditorViewModel _CadEditorViewModel;

      IDisposable CreateModelChangedSubscription()
      {
         // Each Changed event yields its property name. Names are throttled over 100 ms into a
         // DistinctOrderedBuffer, moved to the dispatcher thread, and handed over as one array.
         return Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventArgs>(base.Model, "Changed")
            .Select(x => x.EventArgs.PropertyName)
            .ThrottleWithBuffer(TimeSpan.FromMilliseconds(100), new DistinctOrderedBuffer<string>())
            .ObserveOnDispatcher()
            .Subscribe(this.ModelOnChangedInternal);
      }

      /// <summary>
      /// The repository is created before the editor, which takes it along with an adapter over the
      /// model. Data sets are built only once the editor exists, because they use its scene view
      /// model.
      /// </summary>
      void Initialize()
      {
         RenderService renderService = RenderServiceProvider.Provider.RenderService;

         _Repository = new MeshModelRepository(renderService, true);
         this.CadEditorViewModel = new CadEditorViewModel(
            new CadDeviationAnalysisAdapter(base.Model),
            RenderServiceProvider.Provider.RenderService,
            _Repository,
            base.Model.CreateMeshModelProvider(),
            this.Messenger);

         if (base.Model.CadModel != null)
         {
            BuildDataSetSelectionAndViewModels(base.Model.CadModel);
         }

         if (base.Model.HasPendingCadData && base.Model.AutoLoadPendingCadData)
         {
            var renderMode = this.RenderMode;
            // In Embedded or Interactive render mode, the model's own LoadPendingCadData is called
            // without the progress overlay. In other modes the load goes through
            // ExecuteLoadPendingCadData, with TaskViewModel progress and error handling.
            if (renderMode == Controls.PageRenderMode.Embedded
                || renderMode == Controls.PageRenderMode.Interactive)
            {
               base.Model.LoadPendingCadData();
            }
            else
            {
               this.ExecuteLoadPendingCadData();
            }
         }
      }

      #endregion

      #region ICadStatisticsCalculator

      /// <summary>
      /// Forwards the tolerance (1.0 when omitted) and the data type names to the model's
      /// statistics calculation.
      /// </summary>
      public async Task CalculateAsync(double tolerance = 1.0, params string[] dataTypes)
      {
         await this.Model.CalculateStatisticsAsync(tolerance, dataTypes);
      }

      #endregion ICadStatisticsCalculator
   }
}

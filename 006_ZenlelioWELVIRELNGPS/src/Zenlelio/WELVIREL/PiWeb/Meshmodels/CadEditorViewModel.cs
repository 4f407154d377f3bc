using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.Design.ImageInplaceEditor;
using static Zenlelio.WELVIREL.NGPS.GlobalSettings;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Appearance = Zenlelio.DortaRa.SimpleX.Appearance;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using ICommand = System.Windows.Input.ICommand;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels {
  /// <summary>Represents a view model for an CAD editor element.</summary>
  public class CadEditorViewModel : ViewModelBase<CadEditorModel> {
    private readonly MeshModelRepository _MeshModelRepository;
    private readonly ViewTransformEditor _ViewTransformEditor;
    private readonly RotationCenterEditor _RotationCenterEditor;
    private readonly CadPointVisualizer _CadPointsVisualization;
    private readonly List<LineWidthViewModel> _LineWidthViewModels = new List<LineWidthViewModel>();
    private readonly List<CameraStateViewModel> _CameraStateViewModels = new List<CameraStateViewModel>();

    private bool _MeshModelExplorerWindowCreated;
    private CameraState _HomeCameraState;
    private Position3? _HomeRotationCenter;
    private bool _IsDirty;
    private bool _IsLoadingModel;
    private bool _IsApplyingSettingsToModel;
    private bool _RenderSettingIcon;

    /// <summary>Initializes a new instance of the <see cref="CadEditorViewModel" /> class.</summary>
    /// <param name="model">The model.</param>
    /// <param name="renderService">The RenderService.</param>
    /// <param name="repository">The Repository.</param>
    /// <param name="meshModelProvider">The MeshModelProvider.</param>
    /// <param name="messenger">The Messenger.</param>
    /// <param name="viewerMode">Indicates whether the editor is not used for designing, only for viewing (potentially without a license).</param>
    public CadEditorViewModel( CadEditorModel model, RenderService renderService, MeshModelRepository repository, IMeshModelProvider meshModelProvider, IMessenger messenger, bool viewerMode = false ) : base( model, messenger ) {
      ViewerMode = viewerMode;
      this._MeshModelRepository = repository;
      var configuration = Zenlelio.WELVIREL.Controls.Viewport3DConfiguration.Default;

      this._ViewTransformEditor = new ViewTransformEditor( renderService, configuration.TrackButton, configuration.TranslateButton, configuration.ZoomButton ) {
        IsActive = true, RotationMode = RotationMode.FreeRotation, Gain = 2f
      };
      // The home view starts from the values stored in the element. Null means no home view was
      // set.
      this._HomeCameraState = base.Model.CadHomeCameraState;
      this._HomeRotationCenter = base.Model.CadHomeRotationCenter;
      this._RotationCenterEditor = new RotationCenterEditor( renderService ) {IsActive = false};

      this.SceneViewModel = new SceneViewModel( renderService );
      this.SceneViewModel.SetConfiguration( SceneViewConfiguration.Default );
      this.SceneViewModel.RegisterSceneBranches( this._MeshModelRepository.SceneNodes );
      this.SceneViewModel.Editors.Push( this._ViewTransformEditor );
      this.SceneViewModel.Editors.Push( this._RotationCenterEditor );

      this.MeshModelExplorerViewModel = new MeshModelExplorerViewModel( this._MeshModelRepository, this.SceneViewModel, renderService, messenger ) {
        MeshModelProvider = meshModelProvider,
        CustomColors = NGPS.GlobalSettings.Settings.CustomColors
      };

      // The point visualizer gets its own scene branch, so its visibility can be switched
      // independently of the mesh layers.
      this._CadPointsVisualization = new CadPointVisualizer( renderService.RenderDevice );
      this.SceneViewModel.RegisterSceneBranches( new[] { this._CadPointsVisualization.SceneBranch } );

      this.CreateCameraStateViewModels();
      this.CreateLineWidthViewModels();

      this._MeshModelRepository.CollectionChanged += this.MeshModelRepository_CollectionChanged;
      foreach( MeshModelViewModel meshModelViewModel in this._MeshModelRepository.MeshModelViewModels.Select( pair => pair.Value ) ) {
        meshModelViewModel.PropertyChanged += this.MeshModelViewModel_PropertyChanged;
      }

      // The entries are visited in creation order, with the custom entry last. When the width is
      // not user defined, the loop stops at the first standard entry that matches, and entries
      // before it are deactivated. When it is user defined, no standard entry matches, and the
      // custom entry takes the stored width and becomes active.
      foreach( var lineWidthViewModel in this._LineWidthViewModels ) {
        if( lineWidthViewModel.LineWidth.Equals( base.Model.CadViewConfiguration.LineWidth ) && !base.Model.CadViewConfiguration.UserDefined ) {
          lineWidthViewModel.IsActive = true;
          break;
        }

        else {
          lineWidthViewModel.IsActive = false;
          if( lineWidthViewModel.LineWidthViewModelType == LineWidthViewModelType.Custom && base.Model.CadViewConfiguration.UserDefined ) {
            lineWidthViewModel.LineWidth = base.Model.CadViewConfiguration.LineWidth;
            lineWidthViewModel.IsActive = true;
          }
        }
      }

      this.SceneViewModel.AntialiasingActivated = true;
      this.SceneViewModel.Invalidated += this.OnSceneViewModelInvalidated;
      this.SceneViewModel.PropertyChanged += this.OnSceneViewModelPropertyChanged;
      // The data is loaded after all handlers are attached, so the initial view configuration also
      // reaches the scene.
      this.LoadCadData();
      RenderSettingIcon = true; 
    }

    /// <summary>Occurs when a property of the scene view model changes.</summary>
    public event PropertyChangedEventHandler SceneViewPropertyChanged;

    /// <summary>Occurs when the cad data changes.</summary>
    public event EventHandler<CadModelsChangedEventArgs> CadDataChanged;

    /// <summary>Gets the FitSceneCommand command.</summary>
    public ICommand FitSceneCommand {
      get {
        // Each get returns a new command instance, so bindings should not rely on identity between
        // reads.
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand( this.ExecuteFitScene );
      }
    }

    /// <summary>Gets the SelectRotationCenterCommand command.</summary>
    public ICommand SelectRotationCenterCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand( this.ExecuteSelectRotationCenter );
      }
    }

    /// <summary>Gets the ChangeLayerVisibilityCommand command.</summary>
    public ICommand ChangeLayerVisibilityCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<SceneLayerViewModel>( this.ExecuteChangeLayerVisibility );
      }
    }

    /// <summary>Gets the SetHomeViewCommand command.</summary>
    public ICommand SetHomeViewCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand( this.ExecuteSetHomeView );
      }
    }

    /// <summary>Gets the ResetHomeViewCommand command.</summary>
    public ICommand ResetHomeViewCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand( this.ExecuteResetHomeView );
      }
    }

    /// <summary>Gets the ApplyHomeViewCommand command.</summary>
    public ICommand ApplyHomeViewCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand( this.ExecuteApplyHomeView );
      }
    }

    /// <summary>Gets the ApplyViewCommand command.</summary>
    public ICommand ApplyViewCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<CameraStateViewModel>( this.ExecuteApplyView );
      }
    }

    /// <summary>Gets the ChangeLineWidthCommand command.</summary>
    public ICommand ChangeLineWidthCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<LineWidthViewModel>( this.ExecuteChangeLineWidth );
      }
    }

    /// <summary>Gets the ShowModelExplorerCommand command.</summary>
    public ICommand ShowModelExplorerCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand( this.CreateMeshModelExplorerWindow );
      }
    }

    /// <summary>Gets the ResetRotationCenterCommand command.</summary>
    public ICommand ResetRotationCenterCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand( this.ExecuteResetRotationCenter );
      }
    }

    /// <summary>Gets the SaveCommand command.</summary>
    public ICommand SaveCommand {
      get {
        return new GalaSoft.MvvmLight.CommandWpf.RelayCommand( this.ExecuteSave );
      }
    }

    public bool ViewerMode { get; set; }

    /// <summary>Gets or sets the points.</summary>
    public IReadOnlyList<CadPoint> Points {
      get {
        return this._CadPointsVisualization.Points;
      }
      set {
        this._CadPointsVisualization.Points = value;
        this.SceneViewModel.Invalidate();
      }
    }

    /// <summary>Gets or sets a value indicating whether only the shaded surfaces are displayed.</summary>
    public bool ViewModeShadeOnly {
      get {
        return this._MeshModelRepository.LayerRepository.MeshDefaultAppearanceLayer.IsVisible && !this._MeshModelRepository.LayerRepository.EdgeDefaultAppearanceLayer.IsVisible;
      }
      set {
        // Returning on an unchanged value keeps the editor from being marked dirty and from
        // raising needless notifications.
        if( this.ViewModeShadeOnly == value ) {
          return;
        }

        this._MeshModelRepository.LayerRepository.MeshDefaultAppearanceLayer.IsVisible = value;
        this._MeshModelRepository.LayerRepository.EdgeDefaultAppearanceLayer.IsVisible = !value;
        // The three view modes are derived from the same two layer flags, so all three must be
        // raised together.
        this.RaisePropertyChanged( "ViewModeEdgesOnly" );
        this.RaisePropertyChanged( "ViewModeShadeOnly" );
        this.RaisePropertyChanged( "ViewModeShadeAndEdges" );
        this.SceneViewModel.Invalidate();
        this.IsDirty = true;
      }
    }

    /// <summary>Gets or sets the opacity of the meshes.</summary>
    public byte Opacity {
      get {
        // A missing override opacity counts as 255, the fully opaque value of a byte.
        return this._MeshModelRepository.LayerRepository.MeshOverrideAppearanceLayer.Appearance.Opacity ?? 255;
      }
      set {
        Appearance appearance = this._MeshModelRepository.LayerRepository.MeshOverrideAppearanceLayer.Appearance;
        // The opacity is compared with the nullable value, so setting 255 while no override exists
        // still creates one.
        if( value == appearance.Opacity ) {
          return;
        }

        this._MeshModelRepository.LayerRepository.MeshOverrideAppearanceLayer.Appearance = (Appearance) AppearanceBuilder.Create( appearance ).SetOpacity( value );
        this.SceneViewModel.Invalidate();
        this.IsDirty = true;
      }
    }

    /// <summary>Gets or sets a value indicating whether only the edges are displayed.</summary>
    public bool ViewModeEdgesOnly {
      get {
        return this._MeshModelRepository.LayerRepository.EdgeDefaultAppearanceLayer.IsVisible && !this._MeshModelRepository.LayerRepository.MeshDefaultAppearanceLayer.IsVisible;
      }
      set {
        if( this.ViewModeEdgesOnly == value ) {
          return;
        }

        this._MeshModelRepository.LayerRepository.EdgeDefaultAppearanceLayer.IsVisible = value;
        this._MeshModelRepository.LayerRepository.MeshDefaultAppearanceLayer.IsVisible = !value;
        this.RaisePropertyChanged( "ViewModeEdgesOnly" );
        this.RaisePropertyChanged( "ViewModeShadeOnly" );
        this.RaisePropertyChanged( "ViewModeShadeAndEdges" );
        this.SceneViewModel.Invalidate();
        this.IsDirty = true;
      }
    }

    /// <summary>Gets or sets a value indicating whether both the shaded surfaces and the edges are displayed.</summary>
    public bool ViewModeShadeAndEdges {
      get {
        return this._MeshModelRepository.LayerRepository.EdgeDefaultAppearanceLayer.IsVisible && this._MeshModelRepository.LayerRepository.MeshDefaultAppearanceLayer.IsVisible;
      }
      set {
        if( this.ViewModeShadeAndEdges == value ) {
          return;
        }

        this._MeshModelRepository.LayerRepository.EdgeDefaultAppearanceLayer.IsVisible = value;
        this._MeshModelRepository.LayerRepository.MeshDefaultAppearanceLayer.IsVisible = value;
        this.RaisePropertyChanged( "ViewModeEdgesOnly" );
        this.RaisePropertyChanged( "ViewModeShadeOnly" );
        this.RaisePropertyChanged( "ViewModeShadeAndEdges" );
        this.SceneViewModel.Invalidate();
        this.IsDirty = true;
      }
    }

    /// <summary>Gets or sets a value indicating whether the cad points are displayed.</summary>
    public bool DisplayCadPoints {
      get {
        // A branch with no explicit visibility counts as visible.
        return this._CadPointsVisualization.SceneBranch.IsVisible ?? true;
      }
      set {
        this._CadPointsVisualization.SceneBranch.IsVisible = value;
      }
    }

    /// <summary>Gets a value indicating whether the editor has unsaved changes.</summary>
    public bool IsDirty {
      get {
        return this._IsDirty;
      }
      private set {
        base.Set( ref this._IsDirty, value );
      }
    }

    /// <summary>Gets a value indicating whether the model is currently being loaded.</summary>
    public bool IsLoadingModel {
      get {
        return this._IsLoadingModel;
      }
      private set {
        base.Set( ref this._IsLoadingModel, value );
      }
    }

    /// <summary>Gets the SceneViewModel.</summary>
    public SceneViewModel SceneViewModel { get; }

    /// <summary>Gets the MeshModelExplorerViewModel.</summary>
    public MeshModelExplorerViewModel MeshModelExplorerViewModel { get; }

    /// <summary>Gets the line widths.</summary>
    public IEnumerable<LineWidthViewModel> LineWidths {
      get {
        return this._LineWidthViewModels;
      }
    }

    /// <summary>Gets the continuous view states.</summary>
    public IEnumerable<CameraStateViewModel> CameraStateViewModels {
      get {
        return this._CameraStateViewModels;
      }
    }

    /// <summary>Gets the collection of <see cref="SceneLayerViewModel"/> objects.</summary>
    public IList<KeyValuePair<string, SceneLayerViewModel>> LayerViewModels {
      get {
        // A copy is returned, so callers cannot change the layer repository through this list.
        return new List<KeyValuePair<string, SceneLayerViewModel>>( this._MeshModelRepository.LayerRepository.Model );
      }
    }

    /// <summary>Gets a value indicating whether the view contains cad data or not.</summary>
    public bool HasCadData {
      get {
        return this.CadData != null && this.CadData.Any();
      }
    }

    /// <summary>Gets a value indicating whether the view contains cad models or not.</summary>
    public bool HasCadModels {
      get {
        return this._MeshModelRepository.MeshModels.Any();
      }
    }

    /// <summary>Gets the cad data.</summary>
    public IEnumerable<MeshModelPart> CadData {
      get {
        return this._MeshModelRepository.MeshModels;
      }
    }

    /// <summary>Gets the number of models.</summary>
    public int MeshModelCount {
      get {
        return this._MeshModelRepository.ModelCount;
      }
    }

    /// <summary>Gets all <see cref="MeshModelViewModel"/> objects</summary>
    public IEnumerable<KeyValuePair<Guid, MeshModelViewModel>> MeshModelViewModels {
      get {
        return this._MeshModelRepository.MeshModelViewModels;
      }
    }

    /// <summary>Gets or sets a value indicating whether the render setting icon is shown.</summary>
    public bool RenderSettingIcon {
      get {
        return this._RenderSettingIcon;
      }
      set {
        base.Set( ref this._RenderSettingIcon, value );
      }
    }

    /// <summary>Occurs when the scene view model invalidates.</summary>
    private void OnSceneViewModelInvalidated( object sender, EventArgs e ) {
      // The handler is detached while AntialiasingActivated is set, so that a change which raises
      // Invalidated again cannot re-enter this handler. Antialiasing stays on only while the scene
      // is opaque.
      this.SceneViewModel.Invalidated -= this.OnSceneViewModelInvalidated;
      this.SceneViewModel.AntialiasingActivated = this.SceneViewModel.IsOpaque();
      this.SceneViewModel.Invalidated += this.OnSceneViewModelInvalidated;
    }

    /// <summary>Occurs when the scene view model changes.</summary>
    private void OnSceneViewModelPropertyChanged( object sender, PropertyChangedEventArgs e ) {
      this.IsDirty = true;
      this.SceneViewPropertyChanged?.Invoke( sender, e );
    }

    /// <summary>Occurs when the mesh model collection is changing.</summary>
    private void MeshModelRepository_CollectionChanged( object sender, ObservableDictionaryChangedEventArgs<MeshModelViewModel> e ) {

      foreach( MeshModelViewModel viewModel in e.OldValues ) {
        viewModel.PropertyChanged -= this.MeshModelViewModel_PropertyChanged;
      }

      foreach( MeshModelViewModel mmViewModel in e.NewValues ) {
        // The handler is removed before it is added, so a view model that is reported again is
        // never subscribed twice.
        mmViewModel.PropertyChanged -= this.MeshModelViewModel_PropertyChanged;
        mmViewModel.PropertyChanged += this.MeshModelViewModel_PropertyChanged;
      }

      this.RaisePropertyChanged( "HasCadData" );
      this.RaisePropertyChanged( "MeshModelCount" );
      // These flags tell listeners whether this change removed models, added models, or both.
      this.RaiseCadDataChanged( new CadModelsChangedEventArgs( e.OldValues.Any(), e.NewValues.Any() ) );
      this.IsDirty = true;
    }

    /// <summary>Occurs when a mesh model changes.</summary>
    private void MeshModelViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
      // Property changes of a single model report neither added nor removed models.
      this.RaiseCadDataChanged( new CadModelsChangedEventArgs() );
      this.IsDirty = true;
    }

    /// <summary>Applies the changes to the element.</summary>
    public void ApplyChangesToElement() {

      // Writing the model properties below can call back into LoadCadData, Initialize or
      // ApplyViewConfiguration. Those methods check this flag and return early, so the editor
      // never reloads from values it is in the middle of writing.
      if( this._IsApplyingSettingsToModel ) {
        return;
      }

      // With neither models nor points there is nothing to store, and the element keeps its
      // current settings.
      if( !this.HasCadData && this.Points == null ) {
        return;
      }

      // The flag is set before the first model assignment and cleared only after the last one, so
      // every write-back in between is covered.
      this._IsApplyingSettingsToModel = true;
      base.Model.CadCameraState = this.SceneViewModel.CameraState;
      base.Model.CadRotationCenter = this.SceneViewModel.RotationCenter;
      base.Model.CadHomeCameraState = this._HomeCameraState;
      base.Model.CadHomeRotationCenter = this._HomeRotationCenter;
      var sceneViewConfiguration = this.SceneViewModel.GetConfiguration();
      // A configuration equal to the default is stored as null, so the element only holds
      // properties that differ from the defaults.
      base.Model.CadViewProperties = sceneViewConfiguration != SceneViewConfiguration.Default ? sceneViewConfiguration : null;
      // An empty repository is stored as null rather than as an empty array.
      base.Model.CadData = !this._MeshModelRepository.IsEmpty ? this._MeshModelRepository.MeshModels.ToArray() : null;
      base.Model.CadViewConfiguration = this._MeshModelRepository.GetCadViewConfiguration();
      // The first active entry decides UserDefined: a standard width sets it false, the custom
      // entry sets it true. If no entry is active, the value from GetCadViewConfiguration is kept.
      foreach( LineWidthViewModel lineWidthViewModel in this._LineWidthViewModels ) {
        if( lineWidthViewModel.IsActive && lineWidthViewModel.LineWidthViewModelType == LineWidthViewModelType.Standard ) {
          base.Model.CadViewConfiguration.UserDefined = false;
          break;
        }

        else if( lineWidthViewModel.IsActive && lineWidthViewModel.LineWidthViewModelType == LineWidthViewModelType.Custom ) {
          base.Model.CadViewConfiguration.UserDefined = true;
          break;
        }
      }

      var cadModelConfigurations = this._MeshModelRepository.GetMeshModelConfigurations();
      // An empty configuration set is stored as null, in the same way as CadData.
      base.Model.CadModelProperties = cadModelConfigurations.Count > 0 ? cadModelConfigurations : null;
      this._IsApplyingSettingsToModel = false;
    }

    /// <summary>Gets the view model with the given ID.</summary>
    /// <param name="meshModelPartUuid">The uuid of the mesh model.</param>
    public MeshModelViewModel GetMeshModelViewModel( Guid meshModelPartUuid ) {
      return this._MeshModelRepository[meshModelPartUuid];
    }

    /// <summary>Adds mesh models to this editor.</summary>
    /// <param name="cadData">The cad data.</param>
    /// <param name="cadModelProperties">The cad model properties</param>
    public IEnumerable<MeshModelViewModel> AddCadData( IEnumerable<MeshModelPart> cadData, Dictionary<Guid, MeshModelProperties> cadModelProperties ) {
      return this._MeshModelRepository.AddModels( cadData, cadModelProperties, true );
    }


    /// <summary>Sets the cad data.</summary>
    /// <param name="cadData">The cad data.</param>
    private void SetCadData( IEnumerable<MeshModelPart> cadData, Dictionary<Guid, MeshModelProperties> cadModelProperties ) {
      this._MeshModelRepository.Clear();
      if( cadData != null ) {
        this.AddCadData( cadData, cadModelProperties );
      }
    }


    /// <summary>Clears the cad data.</summary>
    public void ClearCadData() {
      this._MeshModelRepository.Clear();
      this.RaisePropertyChanged( "HasCadData" );
    }

    /// <summary>Fits scene and resets rotation center.</summary>
    public void ResetView() {
      // With no CAD data and hidden points, the fit would have nothing to measure. The points are
      // shown only for the fit and hidden again afterwards.
      bool endPreview = !this.HasCadData && !this.DisplayCadPoints;
      if( endPreview ) {
        this.DisplayCadPoints = true;
      }

      this.FitScene();
      if( endPreview ) {
        this.DisplayCadPoints = false;
      }
    }

    /// <summary>Fits the scene.</summary>
    public void FitScene( bool preserveViewWindow = false, bool preserveViewDirection = false, bool preserveRotationCenter = false ) {
      this.SceneViewModel.FitScene( preserveViewWindow, preserveViewDirection, preserveRotationCenter );
      this.ApplyChangesToElement();
    }

    /// <summary>Fits a <see cref="SceneBranch" /> into the display, if it still isn't visible at least partially, zoom it in.</summary>
    /// <param name="nodes">Nodes to fit into the display, which is also used to determine the rotation point.</param>
    public void FitNodes( IReadOnlyCollection<SceneNode> nodes ) {
      AlignedBox bounds = new BoundingBoxBuilder( true ).Add( nodes ).ToBounds();
      Position3 screenPosition = ViewState.ModelToScreen( bounds.Center, this.SceneViewModel.ViewState );
      float unitsPerPixel = this.SceneViewModel.ViewState.UnitsPerPixel;
      ViewPort viewport = this.SceneViewModel.ViewState.ViewPort;
      // This pans the bounds centre to the viewport centre. For example, with a width of 800, a
      // screen X of 500 and 0.1 units per pixel, the result is -0.1 * (400 - 500) = 10. The Y term
      // has the opposite sign because screen Y grows downward.
      float viewDistanceX = -unitsPerPixel * (viewport.Width * 0.5f - screenPosition.X);
      float viewDistanceY = unitsPerPixel * (viewport.Height * 0.5f - screenPosition.Y);
      // The rotation center is set to the bounds centre before panning, so that later rotation
      // turns about the fitted nodes.
      this.SceneViewModel.RotationCenter = bounds.Center;
      this.SceneViewModel.CameraState = CameraStateBuilder.Pan( this.SceneViewModel.CameraState, viewDistanceX, viewDistanceY );
      // The zoom factor is the smaller view-volume side divided by the bounds diameter. For
      // example, a 200 x 150 volume and a diameter of 50 give 150 / 50 = 3.
      float zoomFactor = System.Math.Min( this.SceneViewModel.CameraState.ViewVolume.WidthX, this.SceneViewModel.CameraState.ViewVolume.WidthY ) / bounds.Diameter;
      this.SceneViewModel.CameraState = CameraStateBuilder.Zoom( this.SceneViewModel.CameraState, zoomFactor, this.SceneViewModel.CameraState );
      this.ApplyChangesToElement();
    }

    /// <summary>Removes the cad data.</summary>
    /// <param name="meshModelID">The id of the mesh model view model.</param>
    public void RemoveCadData( Guid meshModelID ) {
      this._MeshModelRepository.DeleteMeshModel( meshModelID, false );
      this.RaisePropertyChanged( "HasCadData" );
    }

    /// <summary>Configures the SceneViewModel to the current model settings.</summary>
    /// <param name="configuration">The view properties.</param>
    /// <param name="cameraState">The current camera state or <c>null</c>.</param>
    /// <param name="rotationCenter">The current rotation center or <c>null</c>.</param>
    /// <param name="background">The background color.</param>
    private void ConfigureSceneViewModel( SceneViewConfiguration configuration, CameraState cameraState, Position3? rotationCenter, Color4 background ) {

      // Both values are null only when the element holds no stored view. In that case the
      // configuration is applied in full and written back to the element after fitting.
      bool updateConfiguration = cameraState == null && rotationCenter == null;
      this.SceneViewModel.ApplyViewConfiguration( cameraState, rotationCenter, updateConfiguration, configuration, background );
      // The fit keeps the view window and direction, and only recomputes the rotation center.
      this.SceneViewModel.FitScene( preserveViewWindow: true, preserveViewDirection: true, preserveRotationCenter: false );

      if( updateConfiguration ) {
        this.ApplyChangesToElement();
      }
    }

    /// <summary>Configures the view.</summary>
    /// <param name="cadViewConfiguration">The cadViewConfiguration, which contains the information whether the mesh model has standard values or if some of them was changed by the customer. LineWidth is only one configured at this point. </param>
    private void ConfigureView( CadViewConfiguration cadViewConfiguration ) {

      this._MeshModelRepository.ApplyCadViewConfiguration( cadViewConfiguration );
      this.RaisePropertyChanged( "ViewModeEdgesOnly" );
      this.RaisePropertyChanged( "ViewModeShadeOnly" );
      this.RaisePropertyChanged( "ViewModeShadeAndEdges" );
      foreach( LineWidthViewModel lineWidthViewModel in this._LineWidthViewModels ) {
        // This uses a tolerant float comparison. The custom entry has width 0 until it is edited,
        // so it is active only if the configured width equals its value.
        lineWidthViewModel.IsActive = Zenlelio.DortaRa.SimpleX.Math.Equal( lineWidthViewModel.LineWidth, cadViewConfiguration.LineWidth ) ? true : false;
      }
    }


    private void CreateCameraStateViewModels() {
      this._CameraStateViewModels.Add( CameraStateViewModelBuilder.CreateTopView( CameraStateBuilder.DefaultCameraState ) );
      this._CameraStateViewModels.Add( CameraStateViewModelBuilder.CreateBottomView( CameraStateBuilder.DefaultCameraState ) );
      this._CameraStateViewModels.Add( CameraStateViewModelBuilder.CreateLeftView( CameraStateBuilder.DefaultCameraState ) );
      this._CameraStateViewModels.Add( CameraStateViewModelBuilder.CreateRightView( CameraStateBuilder.DefaultCameraState ) );
      this._CameraStateViewModels.Add( CameraStateViewModelBuilder.CreateFrontView( CameraStateBuilder.DefaultCameraState ) );
      this._CameraStateViewModels.Add( CameraStateViewModelBuilder.CreateBackView( CameraStateBuilder.DefaultCameraState ) );
      this._CameraStateViewModels.Add( CameraStateViewModelBuilder.CreateIsoView( CameraStateBuilder.DefaultCameraState ) );
      this._CameraStateViewModels.Add( CameraStateViewModelBuilder.CreateIso70View( CameraStateBuilder.DefaultCameraState ) );
    }

    // The Line Widths are now represented as view models to be able to name the radioButtons via Resource, badly it was only possible by using view models instead of pure values. 
    private void CreateLineWidthViewModels() {
      // The standard widths are 1, 2, 3, 5 and 6. The custom entry starts at 0 and must stay last
      // for the loop in the constructor.
      this._LineWidthViewModels.Add( new LineWidthViewModel( ResourceHelper.Get( typeof( CadEditorViewModel ), "LineWidthExtraThin_Text" ), 1, LineWidthViewModelType.Standard ) );
      this._LineWidthViewModels.Add( new LineWidthViewModel( ResourceHelper.Get( typeof( CadEditorViewModel ), "LineWidthThin_Text" ), 2, LineWidthViewModelType.Standard ) );
      this._LineWidthViewModels.Add( new LineWidthViewModel( ResourceHelper.Get( typeof( CadEditorViewModel ), "LineWidthMedium_Text" ), 3, LineWidthViewModelType.Standard ) );
      this._LineWidthViewModels.Add( new LineWidthViewModel( ResourceHelper.Get( typeof( CadEditorViewModel ), "LineWidthThick_Text" ), 5, LineWidthViewModelType.Standard ) );
      this._LineWidthViewModels.Add( new LineWidthViewModel( ResourceHelper.Get( typeof( CadEditorViewModel ), "LineWidthExtraThick_Text" ), 6, LineWidthViewModelType.Standard ) );
      this._LineWidthViewModels.Add( new LineWidthViewModel( ResourceHelper.Get( typeof( CadEditorViewModel ), "LineWidthCustom_Text" ), 0, LineWidthViewModelType.Custom ) );
    }

    /// <summary>Loads the cad data from the model.</summary>
    public void LoadCadData() {
      
      if( this._IsApplyingSettingsToModel ) {
        return;
      }

      this._MeshModelRepository.CollectionChanged -= this.MeshModelRepository_CollectionChanged;
      this.IsLoadingModel = true;
      // Unlike Initialize, this always clears the repository, even when the element holds no CAD
      // data.
      this.SetCadData( base.Model.CadData, base.Model.CadModelProperties );
      this.ApplyViewConfiguration();
      this.IsLoadingModel = false;
      this._MeshModelRepository.CollectionChanged += this.MeshModelRepository_CollectionChanged;
    }
    /// <summary>Initializes the cad editor.</summary>
    public void Initialize() {

      if( this._IsApplyingSettingsToModel ) {
        return;
      }

      this._MeshModelRepository.CollectionChanged -= this.MeshModelRepository_CollectionChanged;
      this.IsLoadingModel = true;
      var cadData = base.Model.CadData;
      // Existing models are kept when the element holds no CAD data.
      if( cadData != null ) {
        this.SetCadData( cadData, base.Model.CadModelProperties );
      }

      this.ApplyViewConfiguration();
      this.IsLoadingModel = false;
      this._MeshModelRepository.CollectionChanged += this.MeshModelRepository_CollectionChanged;
    }

    /// <summary>Applies the view configuration.</summary>
    public void ApplyViewConfiguration() {

      if( this._IsApplyingSettingsToModel ) {
        return;
      }

      ImageCadEditorAdapter adapter = base.Model as ImageCadEditorAdapter;
      CameraState cameraState = base.Model.CadCameraState;
      // The stored camera is adjusted for the image trimming only when a camera exists, the model
      // is an image adapter, and its trimming differs from the default.
      if( cameraState != null && adapter != null && adapter.TrimmingRect != ImageElement.DefaultTrimmingRect ) {
        cameraState = CameraStateExtensions.ApplyTrimming( cameraState, adapter.TrimmingRect, adapter.OriginalAspectRatio );
      }

      // The repository gets the configuration before the scene is configured. ConfigureView then
      // applies it again and syncs the line-width selection and the view-mode bindings.
      this._MeshModelRepository.ApplyCadViewConfiguration( base.Model.CadViewConfiguration );
      this.ConfigureSceneViewModel( base.Model.CadViewProperties, cameraState, base.Model.CadRotationCenter, base.Model.Background );
      this.ConfigureView( base.Model.CadViewConfiguration );
    }

    /// <summary>Creates the CAD Model Explorer window.</summary>
    private void CreateMeshModelExplorerWindow() {

      // The explorer window is requested at most once for the lifetime of this editor.
      if( this._MeshModelExplorerWindowCreated ) {
        return;
      }

      this.MessengerInstance.Send( new RequestViewMessage( this.MeshModelExplorerViewModel, false ) );
      this._MeshModelExplorerWindowCreated = true;
    }

    #region Command Methods

    /// <summary>Executes the FitSceneCommand command.</summary>
    private void ExecuteFitScene() {

      this.FitScene( preserveViewDirection: true );
      this.IsDirty = true;
    }

    /// <summary>Executes the ResetRotationCenterCommand command.</summary>
    private void ExecuteResetRotationCenter() {

      this.FitScene( preserveViewWindow: true, preserveViewDirection: true );
      this.IsDirty = true;
    }

    /// <summary>Executes the ApplyHomeViewCommand command.</summary>
    private void ExecuteApplyHomeView() {

      this.ExecuteApplyHomeViewCore();
      this.IsDirty = true;
    }

    private void ExecuteApplyHomeViewCore() {

      ConfigurationExtensions.ApplyViewConfiguration( this.SceneViewModel, this._HomeCameraState, this._HomeRotationCenter, false );
    }

    /// <summary>Executes the OnSelectRotationCenter command.</summary>
    private void ExecuteSelectRotationCenter() {

      this._RotationCenterEditor.IsActive = true;
      this.IsDirty = true;
    }

    /// <summary>Executes the ApplyViewCommand command.</summary>
    private void ExecuteApplyView( CameraStateViewModel viewModel ) {

      // The preset camera is applied first. The fit then keeps its direction and the current
      // rotation center, and adjusts only the zoom and position.
      this.SceneViewModel.SetCameraState( viewModel.CameraState, true, true );
      this.FitScene( preserveViewDirection: true, preserveRotationCenter: true );
    }

    /// <summary>Executes the SetHomeViewCommand command.</summary>
    private void ExecuteSetHomeView() {

      this._HomeCameraState = this.SceneViewModel.CameraState;
      this._HomeRotationCenter = this.SceneViewModel.RotationCenter;
      this.IsDirty = true;
    }

    /// <summary>Executes the ResetHomeViewCommand command.</summary>
    private void ExecuteResetHomeView() {

      // Clearing the home values and applying them returns the scene to the view that applying
      // null values produces.
      this._HomeCameraState = null;
      this._HomeRotationCenter = null;
      this.ExecuteApplyHomeViewCore();
      this.IsDirty = true;
    }

    /// <summary>Executes the ChangeLayerVisibilityCommand command.</summary>
    private void ExecuteChangeLayerVisibility( SceneLayerViewModel viewModel ) {

      viewModel.IsVisible = !viewModel.IsVisible;
      this.SceneViewModel.Invalidate();
      this.IsDirty = true;
    }

    private void ExecuteChangeLineWidth( LineWidthViewModel lineWidthViewModel ) {

      if( lineWidthViewModel == null ) {
        return;
      }

      foreach( LineWidthViewModel iterator in this._LineWidthViewModels ) {
        // Exactly the chosen entry becomes active, so the entries behave like a radio group.
        iterator.IsActive = lineWidthViewModel.Equals( iterator );
      }

      if( lineWidthViewModel.LineWidthViewModelType == LineWidthViewModelType.Custom ) {
        // The custom entry opens its dialog as a modal view. UserDefined is set only when the
        // dialog result is true.
        bool? customUserSelect = this.MessengerInstance.RequestView( lineWidthViewModel, true, false );
        if( customUserSelect == true ) {
          base.Model.CadViewConfiguration.UserDefined = true;
        }
      }

      // A width of 0, such as a custom entry never edited, leaves the current line width
      // unchanged.
      if( lineWidthViewModel.LineWidth > 0 ) {
        this.SetLineWidth( lineWidthViewModel.LineWidth );
      }
    }

    private void SetLineWidth( float lineWidth ) {

      Appearance appearance = this._MeshModelRepository.LayerRepository.EdgeOverrideAppearanceLayer.Appearance;
      // A tolerance of 1e-12 treats nearly equal widths as unchanged, which avoids needless
      // invalidation and dirty marking.
      if( ((double?) lineWidth).IsEqualTo( appearance.LineWidth, 1e-12 ) ) {
        return;
      }

      this._MeshModelRepository.LayerRepository.EdgeOverrideAppearanceLayer.Appearance = (Appearance) AppearanceBuilder.Create( appearance ).SetLineWidth( lineWidth );
      this.SceneViewModel.Invalidate();
      this.IsDirty = true;
    }

    /// <summary>Executes the SaveCommand command.</summary>
    private void ExecuteSave() {
      this.ApplyChangesToElement();
    }

    #endregion

    /// <summary>Occurs on request to cleanup the data structure.</summary>
    public override void Cleanup() {

      // The custom colors are copied back to the global settings before the explorer is cleaned
      // up, so edits made in it are kept.
      NGPS.GlobalSettings.Settings.CustomColors = this.MeshModelExplorerViewModel.CustomColors;
      this.ClearCadData();
      this.MeshModelExplorerViewModel.IsActive = false;
      this.MeshModelExplorerViewModel.Cleanup();
      this._MeshModelRepository.Dispose();
      this.SceneViewModel.Dispose();
      this._ViewTransformEditor.Dispose();
      this._RotationCenterEditor.Dispose();
      // The points branch is unregistered before the visualizer that owns it is disposed.
      this.SceneViewModel.UnregisterSceneBranches( new[] { this._CadPointsVisualization.SceneBranch } );
      this._CadPointsVisualization.Dispose();
      // Only the line-width list is emptied here. The camera presets stay in their list.
      this._LineWidthViewModels.Clear();
      base.Cleanup();
    }

    /// <summary>Raises the <see cref="CadDataChanged" /> event.</summary>
    private void RaiseCadDataChanged( CadModelsChangedEventArgs e ) {
      this.CadDataChanged?.Invoke( this, e );
    }

    /// <summary>Provides event arguments for the <see cref="CadDataChanged" /> event.</summary>
    public class CadModelsChangedEventArgs : EventArgs {

      /// <summary>Initializes a new instance of the <see cref="CadModelsChangedEventArgs" /> class.</summary>
      public CadModelsChangedEventArgs() { }

      /// <summary>Initializes a new instance of the <see cref="CadModelsChangedEventArgs" /> class.</summary>
      /// <param name="modelsRemoved">Indicates whether any model was removed with the last change.</param>
      /// <param name="modelsAdded">Indicates whether any model has been added with the last change.</param>
      public CadModelsChangedEventArgs( bool modelsRemoved, bool modelsAdded ) {
        this.ModelsRemoved = modelsRemoved;
        this.ModelsAdded = modelsAdded;
      }

      /// <summary>Gets a value indicating whether any model has been added with the last change.</summary>
      public bool ModelsAdded { get; }

      /// <summary>Gets a value indicating whether any model was removed with the last change.</summary>
      public bool ModelsRemoved { get; }
    }
  }
}

/*
 * Holds the entities whose order the user rearranges and keeps their selection in step with a CAD
 * view. The constructor wraps each entity with a path relative to the list's common parent. It
 * points the mesh connector at the part found at that parent and loads the entities' CAD points
 * into the editor. The Up and Down commands shift the selected rows by one position and then push
 * the list selection to the CAD editor. When 3D selection is on, points picked in CAD pull their
 * entities forward in pick order. Result returns the final order, and Apply/Close send a close
 * message carrying true or false.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Cad;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.UI;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
  internal class CustomCharacteristicSortOrderViewModel : Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ViewModelBase, GongSolutions.Wpf.DragDrop.IDragSource
  {
    private readonly Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IInspectionPlanLookupService _InspectionPlanLookupService;
    private readonly Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IRawDataService _RawDataService;

    /// <summary>
    /// The order of this collection is the order that Result returns. Every change raises
    /// HasEntities, because that property is computed from Count and has no field to notify from.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<InspectionPlanEntityViewModel> EntityViewModels { get; } = new ObservableCollection<InspectionPlanEntityViewModel>();

    private Zenlelio.WELVIREL.NGPS.Data.Qdb.Cad.RawDataCadEditorViewModel _CadEditorViewModel;
    private RawDataMeshModelConnector _MeshModelProvider;
    private bool _HasCadPoints;
    private bool _Enable3dSelection;
    /// <summary>
    /// Position where the next entity picked in 3D is moved to. It is reset to 0 whenever 3D
    /// selection is toggled and wraps back to 0 once it reaches Count.
    /// </summary>
    private int _Next3dSelectionInsertIndex;

    public CustomCharacteristicSortOrderViewModel()
    {
      EntityViewModels.CollectionChanged += (NotifyCollectionChangedEventHandler) ((_, __) => RaisePropertyChanged("HasEntities"));
    }

    public CustomCharacteristicSortOrderViewModel(
      Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IInspectionPlanLookupService inspectionPlanLookupService,
      Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IRawDataService rawDataService,
      IList<IInspectionPlanEntity> originalList)
      : this()
    {
      this._InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof (inspectionPlanLookupService));
      this._RawDataService = rawDataService ?? throw new ArgumentNullException(nameof (rawDataService));
      // The deepest path shared by all entities; each row's Text is shown relative to it.
      PathInformation commonParent = originalList.Select<IInspectionPlanEntity, PathInformation>((Func<IInspectionPlanEntity, PathInformation>) (e => e.Path)).FindCommonParentPart();
      foreach (IInspectionPlanEntity entity in originalList)
        this.EntityViewModels.Add(new InspectionPlanEntityViewModel(entity, commonParent));
      this._MeshModelProvider = new RawDataMeshModelConnector(rawDataService);
      // The entity at the list's common parent path supplies the Uuid of the raw data part whose
      // mesh model the CAD view loads.
      IInspectionPlanEntity entity1 = this._InspectionPlanLookupService.GetEntity(originalList.GetPaths().FindCommonParentPart());
      this._MeshModelProvider.TargetEntities = new RawDataTargetEntity[1]
      {
        new RawDataTargetEntity(RawDataEntity.Part, entity1.Uuid.ToString())
      };
      this._CadEditorViewModel = new RawDataCadEditorViewModel(RenderServiceProvider.Provider.RenderService, new PlainCadEditorModel(), this._MeshModelProvider, this._InspectionPlanLookupService, this._RawDataService);
      // Entities whose conversion gives null are dropped. If no points remain, HasCadPoints is
      // false, and that disables both UpdateSelectedPoints and the 3D pick handler.
      CadPoint[] array = originalList.SelectMany<IInspectionPlanEntity, CadPoint>((Func<IInspectionPlanEntity, IEnumerable<CadPoint>>) (e => this._InspectionPlanLookupService.ToCadPoint(e))).FilterNull<CadPoint>().ToArray<CadPoint>();
      this._CadEditorViewModel.SetPoints(array);
      this.HasCadPoints = array.Length != 0;
      // Picking in the CAD view stays off until Enable3dSelection is set to true.
      this._CadEditorViewModel.AllowPointSelection = false;
      this._CadEditorViewModel.SelectedPointsChanged += new EventHandler(this.CadEditorSelectedPointsChanged);
      this._CadEditorViewModel.CadEditorViewModel.MeshModelExplorerViewModel.ModelStatusVisible = false;
    }

    /// <summary>
    /// Each get builds a new RelayCommand, so CanExecute always reads the current selection.
    /// </summary>
    public ICommand UpCommand => new RelayCommand(new Action(this.ExecuteUp), new Func<bool>(this.CanExecuteUpCommand));

    public ICommand DownCommand => new RelayCommand(new Action(this.ExecuteDown), new Func<bool>(this.CanExecuteDownCommand));

    public ICommand ListBoxSelectCommand => new RelayCommand(new Action(this.ExecuteListBoxSelect));

    private void ExecuteListBoxSelect() => this.UpdateSelectedPoints();

    public ICommand ApplyAndCloseCommand => new RelayCommand((Action) (() => this.Close(true)));

    public ICommand CloseCommand => new RelayCommand((Action) (() => this.Close(false)));

    public bool HasEntities => this.EntityViewModels.Count > 0;

    public bool HasCadPoints
    {
      get => this._HasCadPoints;
      set => this.Set<bool>(ref this._HasCadPoints, value, nameof (HasCadPoints));
    }

    public bool Enable3dSelection
    {
      get => this._Enable3dSelection;
      set
      {
        // Toggling in either direction restarts the pick order at index 0, clears all row
        // selection and pushes that empty selection to the CAD editor. The flag is stored last, so
        // anything that runs during the clearing still sees the previous value.
        this._CadEditorViewModel.AllowPointSelection = value;
        this._Next3dSelectionInsertIndex = 0;
        this.EntityViewModels.ForEach((Action<InspectionPlanEntityViewModel>) (m => m.IsSelected = false));
        this.ExecuteListBoxSelect();
        this.Set<bool>(ref this._Enable3dSelection, value, nameof (Enable3dSelection));
      }
    }

    private bool CanExecuteUpCommand()
    {
      InspectionPlanEntityViewModel planEntityViewModel = this.EntityViewModels.FirstOrDefault<InspectionPlanEntityViewModel>((Func<InspectionPlanEntityViewModel, bool>) (s => s.IsSelected));
      // Up is allowed only when the topmost selected row is not already at index 0, so the whole
      // selected block can move up together.
      return planEntityViewModel != null && this.EntityViewModels.IndexOf(planEntityViewModel) > 0;
    }

    private bool CanExecuteDownCommand()
    {
      InspectionPlanEntityViewModel planEntityViewModel = this.EntityViewModels.LastOrDefault<InspectionPlanEntityViewModel>((Func<InspectionPlanEntityViewModel, bool>) (s => s.IsSelected));
      return planEntityViewModel != null && this.EntityViewModels.IndexOf(planEntityViewModel) < this.EntityViewModels.Count - 1;
    }

    private void ExecuteUp()
    {
      if (!this.UpCommand.CanExecute((object) null))
        return;
      // The selection is snapshotted in top-down order, and each row is moved above its upper
      // neighbour. For example, [A,B,C,D] with B and C selected becomes [B,A,C,D] and then
      // [B,C,A,D], so the block keeps its internal order.
      foreach (InspectionPlanEntityViewModel planEntityViewModel in this.EntityViewModels.Where<InspectionPlanEntityViewModel>((Func<InspectionPlanEntityViewModel, bool>) (e => e.IsSelected)).ToArray<InspectionPlanEntityViewModel>())
      {
        planEntityViewModel.IsSelected = false;
        int oldIndex = this.EntityViewModels.IndexOf(planEntityViewModel);
        if (oldIndex > 0)
        {
          this.EntityViewModels.Move(oldIndex, oldIndex - 1);
          planEntityViewModel.IsSelected = true;
        }
      }
      // After the moves, bindings are notified and the final selection is mirrored into the CAD
      // view.
      this.RaisePropertyChanged("EntityViewModels");
      this.ListBoxSelectCommand.Execute((object) null);
    }

    private void ExecuteDown()
    {
      if (!this.DownCommand.CanExecute((object) null))
        return;
      // Rows are handled bottom-up so that a moving row never swaps with another selected row. For
      // example, [A,B,C,D] with B and C selected becomes [A,B,D,C] and then [A,D,B,C].
      foreach (InspectionPlanEntityViewModel planEntityViewModel in this.EntityViewModels.Where<InspectionPlanEntityViewModel>((Func<InspectionPlanEntityViewModel, bool>) (e => e.IsSelected)).Reverse<InspectionPlanEntityViewModel>().ToArray<InspectionPlanEntityViewModel>())
      {
        planEntityViewModel.IsSelected = false;
        int oldIndex = this.EntityViewModels.IndexOf(planEntityViewModel);
        if (oldIndex < this.EntityViewModels.Count)
        {
          this.EntityViewModels.Move(oldIndex, oldIndex + 1);
          planEntityViewModel.IsSelected = true;
        }
      }
      this.RaisePropertyChanged("EntityViewModels");
      this.ListBoxSelectCommand.Execute((object) null);
    }

    private void CadEditorSelectedPointsChanged(object sender, EventArgs e)
    {
      // Picks are only turned into reordering while 3D selection is on and CAD points exist.
      if (!this.HasCadPoints || !this.Enable3dSelection || this._CadEditorViewModel.SelectedPoints == null)
        return;
      foreach (CadPoint selectedPoint in this._CadEditorViewModel.SelectedPoints)
      {
        CadPoint selected = selectedPoint;
        // A picked point is matched back to its row through the entity stored in the point's Tag,
        // as set by UpdateSelectedPoints.
        InspectionPlanEntityViewModel planEntityViewModel = this.EntityViewModels.FirstOrDefault<InspectionPlanEntityViewModel>((Func<InspectionPlanEntityViewModel, bool>) (m => object.Equals((object) m.Entity, selected.Tag as IInspectionPlanEntity)));
        if (planEntityViewModel != null && !planEntityViewModel.IsSelected)
        {
          int oldIndex = this.EntityViewModels.IndexOf(planEntityViewModel);
          if (oldIndex < this.EntityViewModels.Count)
            this.EntityViewModels.Move(oldIndex, this._Next3dSelectionInsertIndex++);
          if (this._Next3dSelectionInsertIndex == this.EntityViewModels.Count)
            this._Next3dSelectionInsertIndex = 0;
          planEntityViewModel.IsSelected = true;
        }
      }
      // Bindings are refreshed and the selection is re-synced only when at least one point is
      // selected.
      if (!this._CadEditorViewModel.SelectedPoints.Any<CadPoint>())
        return;
      this.RaisePropertyChanged("EntityViewModels");
      this.ListBoxSelectCommand.Execute((object) null);
    }

    private void UpdateSelectedPoints()
    {
      if (!this.HasCadPoints)
        return;
      // Each selected entity that has a CAD location becomes a point coloured by its category,
      // with the entity itself as the Tag. Selected entities without a location are left out of
      // the CAD selection.
      this._CadEditorViewModel.SelectedPoints = this.EntityViewModels.Where<InspectionPlanEntityViewModel>((Func<InspectionPlanEntityViewModel, bool>) (m => m.IsSelected)).Select<InspectionPlanEntityViewModel, IInspectionPlanEntity>((Func<InspectionPlanEntityViewModel, IInspectionPlanEntity>) (p => p.Entity)).Where<IInspectionPlanEntity>((Func<IInspectionPlanEntity, bool>) (e => ((IReadOnlyCadLocation) e).GetCadLocation().HasValue)).Select<IInspectionPlanEntity, CadPoint>((Func<IInspectionPlanEntity, CadPoint>) (p => new CadPoint(DataTreeNode.GetCategoryColorWpf(p.GetCategory()), ((IReadOnlyCadLocation) p).GetCadLocation().Value, ((IReadOnlyCadLocation) p).GetCadDirection(), p.GetCategory(), (object) p)));
    }

    public override void Cleanup()
    {
      // The handler is detached before the editor is cleaned up and released. After this, members
      // that use the editor, such as the Enable3dSelection setter, can no longer be called.
      this._CadEditorViewModel.CadEditorViewModel.MeshModelExplorerViewModel.IsActive = false;
      this._CadEditorViewModel.SelectedPointsChanged -= new EventHandler(this.CadEditorSelectedPointsChanged);
      this._CadEditorViewModel.Cleanup();
      this._CadEditorViewModel = null;
      base.Cleanup();
    }

    /// <summary>
    /// Apply sends true and Close sends false, so the view can tell whether Result should be taken.
    /// </summary>
    private void Close(bool result) => this.Messenger.Send<CloseViewMessage>(new CloseViewMessage(new bool?(result)));

    public IMessenger Messenger => this.MessengerInstance;

    public Zenlelio.WELVIREL.NGPS.Data.Qdb.Cad.RawDataCadEditorViewModel CadEditorViewModel => this._CadEditorViewModel;

    /// <summary>
    /// Builds a fresh list in the current display order on each call.
    /// </summary>
    public List<IInspectionPlanEntity> Result => new List<IInspectionPlanEntity>(this.EntityViewModels.Select<InspectionPlanEntityViewModel, IInspectionPlanEntity>((Func<InspectionPlanEntityViewModel, IInspectionPlanEntity>) (a => a.Entity)));

    public void StartDrag(IDragInfo dragInfo)
    {
      // A single item is dragged as itself. Several items are sorted by their current list
      // position first, so their order is kept when they are dragged.
      int num = dragInfo.SourceItems.Cast<object>().Count<object>();
      if (num == 1)
      {
        dragInfo.Data = dragInfo.SourceItems.Cast<object>().First<object>();
      }
      else if (num > 1)
      {
        InspectionPlanEntityViewModel[] array = dragInfo.SourceItems.Cast<InspectionPlanEntityViewModel>().OrderBy<InspectionPlanEntityViewModel, int>((Func<InspectionPlanEntityViewModel, int>) (e => this.EntityViewModels.IndexOf(e))).ToArray<InspectionPlanEntityViewModel>();
        dragInfo.Data = TypeUtilities.CreateDynamicallyTypedList((IEnumerable) array);
      }
      // Nothing can be dropped when no data was set; otherwise the drag may copy or move.
      dragInfo.Effects = dragInfo.Data == null ? DragDropEffects.None : DragDropEffects.Copy | DragDropEffects.Move;
    }

    public bool CanStartDrag(IDragInfo dragInfo) => true;

    public void Dropped(IDropInfo dropInfo)
    {
    }

    public void DragDropOperationFinished(
      DragDropEffects operationResult,
      IDragInfo dragInfo)
    {
    }

    public void DragCancelled()
    {
    }

    public bool TryCatchOccurredException(Exception exception) => false;
  }
}

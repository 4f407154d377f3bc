/*
 * Builds the editing state for an element's list of HyperRef actions. It holds a grouped catalog
 * with one sample view model per registered action type, and the current list wrapped in view
 * models. The add command copies the selected catalog entry by resolving a fresh instance of its
 * type. GetHyperRefActions reads the edited models back out in list order. Each view model's class
 * is picked from the action type's configuration editor attribute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class HyperRefEditorViewModel : ViewModelBase<Report>
   {
      private readonly Element.Element _OwnerElement;
      private readonly IInstanceResolver _InstanceResolver;

      public HyperRefEditorViewModel(Report report, Element.Element ownerElement, IEnumerable<HyperRefAction> actions)
         : base(report)
      {
         _OwnerElement = ownerElement ?? throw new ArgumentNullException(nameof(ownerElement));
         // The resolver from the report's service container creates both action instances and the
         // specialized view models.
         _InstanceResolver = report.ServiceContainer.GetInstance<IInstanceResolver>();

         // No CanExecute predicate is given, so both commands are always enabled.
         AddActionCommand = new RelayCommand(ExecuteAddAction, false);
         RemoveActionCommand = new RelayCommand<HyperRefActionViewModel>(ExecuteRemoveAction, false);

         AvailableActions = GlobalHyperRefActionTable.AllActions
            .Select(actionType => (HyperRefAction)_InstanceResolver.Resolve(actionType))
            .Select(action => CreateActionViewModel(action, report, ownerElement))
            .Where(viewModel => viewModel != null)
            .ToList();

         // Groups the catalog by Category and clears its current item, so the add command does
         // nothing until the user picks an entry.
         var availableActionsView = CollectionViewSource.GetDefaultView(AvailableActions);
         availableActionsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(HyperRefActionViewModel.Category)));
         availableActionsView.MoveCurrentToPosition(-1);

         foreach (var action in actions)
            Actions.Add(CreateActionViewModel(action, Model, ownerElement));
      }

      public ObservableCollection<HyperRefActionViewModel> Actions { get; } = new ObservableCollection<HyperRefActionViewModel>();

      public ICommand AddActionCommand { get; }

      public ICommand RemoveActionCommand { get; }

      public IReadOnlyList<HyperRefActionViewModel> AvailableActions { get; }

      public HyperRefAction[] GetHyperRefActions()
      {
         return Actions.Select(action => action.Model).ToArray();
      }

      private HyperRefActionViewModel CreateActionViewModel(HyperRefAction action, Report report, Element.Element ownerElement)
      {
         // Only attributes declared on the concrete action type count. With none, ViewModelType is
         // null, IsAssignableFrom returns false, and the plain base view model is used, showing
         // just name and category.
         var configEditor = action.GetType().GetCustomAttributes<HyperRefConfigurationEditorAttribute>(false).FirstOrDefault();
         HyperRefActionViewModel viewModel = typeof(HyperRefActionViewModel).IsAssignableFrom(configEditor?.ViewModelType)
                                                ? (HyperRefActionViewModel)_InstanceResolver.Resolve(configEditor.ViewModelType)
                                                : new HyperRefActionViewModel();

         viewModel.Initialize(action, report, ownerElement);
         return viewModel;
      }

      private void ExecuteAddAction()
      {
         var action = (CollectionViewSource.GetDefaultView(AvailableActions).CurrentItem as HyperRefActionViewModel)?.Model;
         if (action != null)
         {
            // A new instance of the selected type is resolved, so the catalog's sample action
            // never enters the list. The new entry becomes current and the catalog selection is
            // cleared again.
            var actionViewModel = CreateActionViewModel((HyperRefAction)_InstanceResolver.Resolve(action.GetType()), Model, _OwnerElement);
            Actions.Add(actionViewModel);
            CollectionViewSource.GetDefaultView(Actions).MoveCurrentTo(actionViewModel);
            CollectionViewSource.GetDefaultView(AvailableActions).MoveCurrentToPosition(-1);
         }
      }

      private void ExecuteRemoveAction(HyperRefActionViewModel action)
      {
         Actions.Remove(action);
      }
   }
}

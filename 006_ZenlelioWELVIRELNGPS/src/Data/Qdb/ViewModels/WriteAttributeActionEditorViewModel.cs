/*
 * Edits a list of write attribute actions by wrapping each model action in a
 * WriteAttributeActionViewModel. Any change to that collection, or to a property of one of its
 * items, rebuilds the model list from scratch. The same change recomputes which definitions are
 * still unused and raises ActionsChanged. Commands add an action for the first unused definition,
 * remove one, or open a system variable expression editor through the messenger. The provider's
 * system variables feed the highlighting, auto completion and element generation used when editing
 * expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
  public class WriteAttributeActionEditorViewModel : ViewModelBase<IList<WriteAttributeAction>>
  {
    public WriteAttributeActionEditorViewModel(
      IList<WriteAttributeAction> model,
      IList<AbstractAttributeDefinition> definitions,
      CatalogCollection catalogs,
      ISystemVarCollectionProvider systemVarCollectionProvider
    ) : base(model)
    {
      Definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
      Catalogs = catalogs ?? throw new ArgumentNullException(nameof(catalogs));
      _SystemVarCollectionProvider = systemVarCollectionProvider ?? throw new ArgumentNullException(nameof(systemVarCollectionProvider));

      AddActionCommand = new Command(ExecuteAddAction, CanExecuteAddAction);
      RemoveActionCommand = new Command<WriteAttributeActionViewModel>(ExecuteRemoveAction, CanExecuteRemoveAction);
      // The existing actions are wrapped before the handlers are attached, so filling Actions here
      // does not trigger a rebuild of the model.
      model.ForEach(action => { Actions.Add(new WriteAttributeActionViewModel(action, definitions, Catalogs)); });
      // Every item's choices become the definitions whose keys no model action uses yet.
      UpdateActions();

      Actions.CollectionChanged += CollectionChanged;
      Actions.ItemPropertyChanged += CollectionChanged;

      SystemVarHighlightingDefinition = new SystemVariableHighlightingDefinition(_SystemVarCollectionProvider.SystemVariables, LabelElement.HighlightingColors, null);
      SystemVarAutoCompletionGenerator = new SystemVariableAutoCompletionGenerator(_SystemVarCollectionProvider.SystemVariables);
      SystemVarElementGenerator = new SystemVariableDocumentElementGenerator(_SystemVarCollectionProvider.SystemVariables);
    }

    public event EventHandler ActionsChanged;

    public ICommand AddActionCommand { get; }

    public ICommand RemoveActionCommand { get; }

    public ICommand ShowEditorCommand
    {
      // A new command instance is created on every read.
      get { return new Command<WriteAttributeActionViewModel>(ExecuteShowExpressionEditor); }
    }

    private void ExecuteShowExpressionEditor(WriteAttributeActionViewModel action)
    {
      var viewModel = new SystemVariableExpressionViewModel(_SystemVarCollectionProvider) {Expression = action.Expression};
      // The edited text only reaches the action when the view answers true; false or null leave
      // the expression unchanged.
      Messenger.Send(new RequestViewMessage(viewModel, ok =>
      {
        if (ok == true)
        {
          action.Expression = viewModel.Expression;
        }
      }));
    }

    public IMessenger Messenger => MessengerInstance;

    public ItemsChangedObservableCollection<WriteAttributeActionViewModel> Actions { get; } = new ItemsChangedObservableCollection<WriteAttributeActionViewModel>();

    protected readonly IList<AbstractAttributeDefinition> Definitions;
    protected readonly CatalogCollection Catalogs;
    /// <summary>
    /// False for an empty definition list, which also disables adding.
    /// </summary>
    public bool DataSourceAvailable => Definitions.Any();

    public IHighlightingDefinition SystemVarHighlightingDefinition { get; }
    public IAutoCompletionGenerator SystemVarAutoCompletionGenerator { get; }
    public IDocumentElementGenerator SystemVarElementGenerator { get; }
    private readonly ISystemVarCollectionProvider _SystemVarCollectionProvider;

    private void ExecuteAddAction()
    {
      // Picks the first definition whose key no model action uses. CanExecuteAddAction guards this
      // step, because First throws when no such definition is left.
      var newAction = new WriteAttributeAction(Definitions
        .Where(definition => Model.All(action => action.Key != definition.Key)).First().Key);
      // Adding raises CollectionChanged, but the rebuild copies the new action into the model only
      // once its Value is not null.
      Actions.Add(new WriteAttributeActionViewModel(newAction , Definitions , Catalogs));
    }

    private bool CanExecuteAddAction()
    {
      // True while at least one definition key is absent from the model.
      return DataSourceAvailable && Definitions.Any(definition => Model.All(action => action.Key != definition.Key));
    }

    private void ExecuteRemoveAction(WriteAttributeActionViewModel item)
    {
      Actions.Remove(item);
    }

    private static bool CanExecuteRemoveAction(WriteAttributeActionViewModel item)
    {
      return item != null;
    }

    private void CollectionChanged(object sender, EventArgs e)
    {
      // The model is rebuilt in the order of Actions, and items whose Value is null are left out.
      // For example, items holding "A", null and 2.5 give a model of two actions.
      Model.Clear();
      foreach (var model in Actions)
      {
        if (model.Value != null)
        {
          Model.Add(model.ToWriteAction());
        }
      }
      // Runs after the rebuild, so the unused definitions are computed from the new model.
      UpdateActions();
      OnChanged();
    }

    /// <summary>
    /// The base only raises ActionsChanged with empty arguments; overrides can add more handling.
    /// </summary>
    protected virtual void OnChanged()
    {
      ActionsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateActions()
    {
      // The query is lazy, so it is evaluated against Model again for each item that enumerates
      // it.
      var unusedDefinitions = Definitions.Where(definition => Model.All(action => action.Key != definition.Key));
      Actions.ForEach(item =>
      {
        item.UpdateAvailableDefinitions(unusedDefinitions);
      });
    }
  }
}

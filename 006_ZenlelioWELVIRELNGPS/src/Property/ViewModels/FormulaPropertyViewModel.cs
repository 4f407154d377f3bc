/*
 * Edits a formula string by typing or through an expression dialog. The constructor reads its
 * options from a FormulaPropertyMetadata when one is given. It then picks the first label element
 * and the first system-variable provider among the edited objects. When that provider has
 * variables, it builds the highlighting, auto-completion and element generators for the text
 * editor. RunCommand is enabled only when a provider exists. It opens the dialog with a copy of
 * the current formula and writes the result back only when the dialog confirms.
 */
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    /// Represents a viewmodel which is used to edit a formula.
    /// </summary>
    public class FormulaPropertyViewModel : TextWithCommandViewModelBase
    {
        #region Fields (7)

        private readonly bool _ShowOnlyWritableVariables;
        private readonly int _SystemVarCollectionProviderLevel;
        private readonly ISystemVarCollectionProvider _SystemVarCollectionProvider;
        private readonly ILabelElement _LabelElement;
        private IHighlightingDefinition _SystemVarHighlightingDefinition;
        private IAutoCompletionGenerator _SystemVarAutoCompletionGenerator;
        private IDocumentElementGenerator _SystemVarElementGenerator;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The settings come from a <see cref="FormulaPropertyMetadata"/>, where given. The
        /// variables that the dialog offers and the editor highlights are those of the first edited
        /// object that provides system variables (an element); without one the dialog can't run.
        /// </summary>
        public FormulaPropertyViewModel(IPropertyConnector<string> model, IPropertyMetadata metadata = null)
            : base(model, metadata)
        {
            var formulaMetadata = metadata as FormulaPropertyMetadata;
            // Without formula metadata, all variables are offered and the level falls back to -1.
            _ShowOnlyWritableVariables = formulaMetadata?.ShowOnlyWritableVariables ?? false;
            _SystemVarCollectionProviderLevel = formulaMetadata?.SystemVarCollectionProviderLevel ?? -1;

            var wrappedObjects = model.GetWrappedObjects().ToList();
            // The label element and the provider are looked up separately, so they can be
            // different objects or the same one.
            _LabelElement = wrappedObjects.OfType<ILabelElement>().FirstOrDefault();
            _SystemVarCollectionProvider = wrappedObjects.OfType<ISystemVarCollectionProvider>().FirstOrDefault();

            var systemVariables = _SystemVarCollectionProvider?.SystemVariables;
            // With no provider or no variables, the three generator properties stay null and the
            // editor gets no variable support.
            if (systemVariables != null)
            {
                SystemVarHighlightingDefinition = new SystemVariableHighlightingDefinition(systemVariables, LabelElement.HighlightingColors, null);
                SystemVarAutoCompletionGenerator = new SystemVariableAutoCompletionGenerator(systemVariables);
                SystemVarElementGenerator = new SystemVariableDocumentElementGenerator(systemVariables);
            }

            // The can-execute check guards RunDialog, which dereferences the provider without a
            // null check.
            RunCommand = new RelayCommand(RunDialog, () => _SystemVarCollectionProvider != null);
        }

        #endregion Constructors

        #region Properties (3)

        /// <summary>
        /// Gets the highlighting definition for system variables.
        /// </summary>
        public IHighlightingDefinition SystemVarHighlightingDefinition
        {
            get { return _SystemVarHighlightingDefinition; }
            private set { Set(ref _SystemVarHighlightingDefinition, value, nameof(SystemVarHighlightingDefinition)); }
        }

        /// <summary>
        /// Gets the auto completion generator for system variables.
        /// </summary>
        public IAutoCompletionGenerator SystemVarAutoCompletionGenerator
        {
            get { return _SystemVarAutoCompletionGenerator; }
            private set { Set(ref _SystemVarAutoCompletionGenerator, value, nameof(SystemVarAutoCompletionGenerator)); }
        }

        /// <summary>
        /// Gets the document element generator for system variables.
        /// </summary>
        public IDocumentElementGenerator SystemVarElementGenerator
        {
            get { return _SystemVarElementGenerator; }
            private set { Set(ref _SystemVarElementGenerator, value, nameof(SystemVarElementGenerator)); }
        }

        #endregion Properties

        #region Methods (1)

        /// <summary>
        /// Shows the dialog used to edit the expression.
        /// </summary>
        protected virtual void RunDialog()
        {
            // The label element's formatter is used when there is one. With no label element, null
            // is passed instead.
            var formatInformations = new FormatInformations(CultureInfo.CurrentCulture, _LabelElement?.Formatter);
            // The dialog edits its own copy of the expression, so cancelling leaves Model
            // untouched.
            var viewModel = new SystemVariableExpressionViewModel(_SystemVarCollectionProvider, _SystemVarCollectionProvider.UserData, formatInformations)
            {
                ShowOnlyWritableVariables = _ShowOnlyWritableVariables,
                Expression = Model.Value
            };

            // Only an explicit true result stores the edited expression. False and null both
            // discard it.
            Messenger.Send(new RequestViewMessage(viewModel, result =>
            {
                if (result == true)
                {
                    Model.Value = viewModel.Expression;
                }
            }, true));
        }

        #endregion Methods
    }
}

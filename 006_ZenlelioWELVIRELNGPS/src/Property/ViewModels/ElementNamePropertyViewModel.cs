/*
 * Edits the name of the selected label elements and tracks which other elements on the page hold
 * connections to them. Each refresh rebuilds a table from every selected label to its referencing
 * elements. That table drives the reference count, the highlight and select messages, and whether
 * a typed name can be applied. The typed name stays local until the rename command writes it to
 * the model. That command can also rewrite the formulas of referencing elements that look up the
 * old name through Value or Values calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using Antlr.Runtime;
using Antlr.Runtime.Tree;

using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Formatting;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class ElementNamePropertyViewModel : PropertyViewModelBase<string>
    {
        #region private members

        /// <summary>
        /// Keys are the selected label elements, each mapped to the distinct elements whose
        /// connections include it; rebuilt from scratch on every refresh.
        /// </summary>
        private readonly IDictionary<ILabelElement, ISet<ILabelElement>> _ReferencesTable = new Dictionary<ILabelElement, ISet<ILabelElement>>();

        /// <summary>
        /// Pending name from the editor; it can differ from the model until a rename is applied.
        /// </summary>
        private string _Name;
        private int _ReferenceCount;
        private bool _IsRenamingAppliable;
        private bool _IsValidNameDefined;
        #endregion
        #region constructors
        public ElementNamePropertyViewModel(IPropertyConnector<string> model, IPropertyMetadata metadata = null) : base(model, metadata)
        {
            ApplyRenameCommand = new RelayCommand<bool>(ExecuteApplyRename);
            HighlightReferencesCommand = new RelayCommand(() => ExecuteHighlightReferences());
            RemoveHighlightReferencesCommand = new RelayCommand(() => ExecuteHighlightReferences(clear: true));
            SelectReferencesCommand = new RelayCommand(ExecuteSelectReferences);

            Refresh();
        }
        #endregion
        #region public properties

        public ICommand ApplyRenameCommand { get; }

        public ICommand HighlightReferencesCommand { get; }

        public ICommand RemoveHighlightReferencesCommand { get; }

        public ICommand SelectReferencesCommand { get; }

        public string Name
        {
            get { return _Name; }
            set
            {
                if (Set(ref _Name, value))
                {
                    // Applying becomes possible as soon as one selected element's current name
                    // differs from the pending one.
                    IsRenamingAppliable = _ReferencesTable.Keys.Any((element) => element.Name != _Name);
                }
            }
        }

        public int ReferenceCount
        {
            get { return _ReferenceCount; }
            private set { Set(ref _ReferenceCount, value); }
        }

        public bool IsRenamingAppliable
        {
            get { return _IsRenamingAppliable; }
            private set { Set(ref _IsRenamingAppliable, value); }
        }

        public bool IsValidNameDefined
        {
            get { return _IsValidNameDefined; }
            private set { Set(ref _IsValidNameDefined, value); }
        }
        #endregion
        #region protected methods
        protected override void RefreshRequested()
        {
            string name;
            HasDifferentValues = !CompareHelper.HasOneDistinctValue(Model.Values, out name);

            // Rebuilt before Name is assigned, because the Name setter compares against the
            // table's keys; mixed names leave the pending name empty.
            UpdateReferences();

            Name = HasDifferentValues ? "" : name;
        }

        protected override void CommandsRequested(IList<CommandInfo> commands)
        {
            commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
            commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
        }
        #endregion
        #region private methods
        /// <summary>
        /// Example: with selected labels A and B, an element X connected to both and an element Y
        /// connected to A give sets {X, Y} and {X}, so ReferenceCount is 2.
        /// </summary>
        private void UpdateReferences()
        {
            _ReferencesTable.Clear();
            List<ILabelElement> labelElements = Model.GetWrappedObjects()
                                    .OfType<ILabelElement>().ToList();
            // Without label elements the table stays empty, which also disables selecting
            // references and applying a rename.
            if (labelElements.Count == 0)
            {
                ReferenceCount = 0;
                IsValidNameDefined = false;
                return;
            }

            // Only the page of the first selected label is searched, and only elements that expose
            // connections can count as references.
            IEnumerable<IConnectedElementsProvider> labelParentElements = Zenlelio.WELVIREL.NGPS.Globals.ElementFinder
                                    .FindAll<Zenlelio.WELVIREL.NGPS.Element.Element>(((Zenlelio.WELVIREL.NGPS.Element.Element)labelElements.First()).Page, false).OfType<IConnectedElementsProvider>();

            foreach (ILabelElement labelElement in labelElements)
            {
                _ReferencesTable[labelElement] = new HashSet<ILabelElement>();
            }

            foreach (IConnectedElementsProvider parentElement in labelParentElements)
            {
                foreach (ElementConnection connection in parentElement.GetElementConnections())
                {
                    foreach (ILabelElement element in labelElements)
                    {
                        // Matched by reference identity: the label itself must appear in the
                        // connection's element list.
                        if (connection.Elements.Any((entry) => entry == element))
                        {
                            // The HashSet keeps an element reached through several connections
                            // only once.
                            _ReferencesTable[element].Add((ILabelElement)parentElement);
                        }
                    }
                }
            }

            ReferenceCount = new HashSet<ILabelElement>(_ReferencesTable.Values.SelectMany((set) => set)).Count;
            IsValidNameDefined = _ReferencesTable.Keys.Any((element) => !string.IsNullOrEmpty(element.Name));
        }

        private void ExecuteApplyRename(bool updateReferencedFormulas)
        {
            if (!_IsRenamingAppliable)
            {
                return;
            }

            // Groups referencing elements by each label's current name, merging sets when several
            // labels share a name; this must run before the model is written, since that write
            // changes the names read as keys.
            Dictionary<string, ISet<ILabelElement>> newTable = new Dictionary<string, ISet<ILabelElement>>();
            foreach (var tableEntry in _ReferencesTable)
            {
                ISet<ILabelElement> set;
                if (newTable.TryGetValue(tableEntry.Key.Name, out set))
                {
                    foreach (ILabelElement element in tableEntry.Value)
                    {
                        set.Add(element);
                    }
                    continue;
                }

                newTable[tableEntry.Key.Name] = new HashSet<ILabelElement>(tableEntry.Value);
            }

            // Taken before the write, so the edit messages cover the elements found under the old
            // names.
            HashSet<ILabelElement> references = new HashSet<ILabelElement>(GetReferences());

            Model.Value = _Name;
            if (updateReferencedFormulas && references.Any())
            {
                Messenger.Send(new PropertyEditorMessage(PropertyEditorMessage.MessageKindType.BeginEdit, references, ResourceHelper.Get<ElementNamePropertyViewModel>("AdjustFormulas")));
                
                foreach (var tableEntry in newTable)
                {
                    foreach (var formulaElement in tableEntry.Value)
                    {
                        // A formula that does not parse gives null and is left unchanged;
                        // otherwise its old-name lookups are rewritten and the tree is formatted
                        // back into text.
                        CommonAcceptingNode script = SystemExpressionEngine.ThreadInstance.Parse(formulaElement.Text, false);
                        if (script != null)
                        {
                            UpdateTree(script, tableEntry.Key, _Name);
                            formulaElement.Text = new ScriptFormater().Run(script);
                        }
                    }
                }

                Messenger.Send(new PropertyEditorMessage(PropertyEditorMessage.MessageKindType.EndEdit, references, ResourceHelper.Get<ElementNamePropertyViewModel>("AdjustFormulas")));
            }
            // Cleared before Refresh, which then rebuilds the table under the new names and
            // recomputes the flag through the Name setter.
            IsRenamingAppliable = false;

            Refresh();
        }

        /// <summary>
        /// Walks the whole syntax tree and, at each Value or Values call whose first argument is a
        /// string literal equal to the old name, swaps that literal for the new name.
        /// </summary>
        private static void UpdateTree(ITree tree, string oldReference, string newReference)
        {
            if (tree == null || tree.ChildCount == 0)
            {
                return;
            }

            AcceptingIdNode idNode = tree is AcceptingFunctionNode ? tree.GetChild(0) as AcceptingIdNode : null;
            if (idNode != null)
            {
                if (string.Equals(idNode.Text, "Value") ||
                    string.Equals(idNode.Text, "Values"))
                {
                    // Only the first argument is checked; the null-conditional access stops
                    // quietly when the call has no parameter list or no argument.
                    ITree paramNode = (tree.GetChild(1) as AcceptingParameterListNode)?.GetChild(0);
                    AcceptingStringNode stringNode = paramNode?.GetChild(0) as AcceptingStringNode;
                    if (stringNode != null && stringNode.Token.Text == oldReference)
                    {
                        // A copy of the old token with only its text changed, so the rest of the
                        // token carries over into the new node.
                        var token = new CommonToken(stringNode.Token) { Text = newReference };
                        paramNode.SetChild(0, new AcceptingStringNode(token));
                    }
                }
            }

            // Recursion continues into all children, including a node just replaced, so nested
            // calls are handled too.
            for (int i = 0; i < tree.ChildCount; i++)
            {
                UpdateTree(tree.GetChild(i), oldReference, newReference);
            }
        }
        
        /// <summary>
        /// Sends the current references for highlighting, or null to clear the highlight.
        /// </summary>
        private void ExecuteHighlightReferences(bool clear = false)
        {
            Messenger.Send(new PropertyEditorMessage(
                PropertyEditorMessage.MessageKindType.HighlightElements,
                clear ? null : GetReferences()));
        }

        private void ExecuteSelectReferences()
        {
            // The check is on the table, not on the references, so labels that nothing references
            // still send an empty set.
            if(_ReferencesTable.Any())
            {
                Messenger.Send(new PropertyEditorMessage(PropertyEditorMessage.MessageKindType.SelectReferences, GetReferences()));
            }
        }

        /// <summary>
        /// Union of all sets, so an element referencing several selected labels appears once.
        /// </summary>
        private ISet<ILabelElement> GetReferences()
        {
            return new HashSet<ILabelElement>(_ReferencesTable.Values.SelectMany((set) => set));
        }

        /// <summary>
        /// Copies the pending name, not the model value; copying is blocked while values differ.
        /// </summary>
        private bool CanCopy(bool performExecute)
        {
            bool returnValue = !HasDifferentValues;
            if (returnValue && performExecute)
            {
                SerializableClipboardHelper.Store(_Name);
            }
            return returnValue;
        }

        /// <summary>
        /// Pasted text only becomes the pending name; the model changes once the rename is applied.
        /// </summary>
        private bool CanPaste(bool performExecute)
        {
            bool returnValue = SerializableClipboardHelper.HasDataForFormats(SerializableClipboardHelper.Formats.Text);
            if (returnValue && performExecute)
            {
                Name = SerializableClipboardHelper.GetText();
            }
            return returnValue;
        }
        #endregion
    }
}

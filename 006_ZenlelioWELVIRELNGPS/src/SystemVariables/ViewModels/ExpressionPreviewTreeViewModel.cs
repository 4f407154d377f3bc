/*
 * Builds a preview of a parsed system expression as a tree of items, each showing a
 * subexpression's evaluated value, value kind and source range. The view model holds the tree and
 * runs evaluation on a background task through an async command, then publishes the built item
 * tree as Result. The nested visitor walks the accepting-node tree and hangs new items under the
 * item on top of a stack. Consecutive string nodes are merged into one pending text item, which is
 * flushed when a chunk ends or a math node begins. Replacing Tree clears Result, and a run whose
 * tree was replaced before it finished discards its output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels
{
    /// <summary>
    /// Exposes the expression tree to preview and its evaluated item tree; the model is the
    /// variable collection passed to every evaluation.
    /// </summary>
    public class ExpressionPreviewTreeViewModel : ViewModelBase<ISystemVarCollection>
    {
        /// <summary>
        /// Handed unchanged to every engine evaluation call made by the builder.
        /// </summary>
        private readonly object _UserData;
        /// <summary>
        /// Applied only to the root item's value; nested items use a format built from this
        /// format's provider alone.
        /// </summary>
        private readonly FormatInformations _FormatInformation;
        private CommonAcceptingNode _Tree;
        private ExpressionPreviewTreeItemViewModel _Result;
        /// <summary>
        /// Blocks overlapping evaluations, because a second run returns early while this is true.
        /// </summary>
        private bool _IsRunning;

        public ExpressionPreviewTreeViewModel(ISystemVarCollection model, object userData = null, FormatInformations formatInformation = null)
            : base(model)
        {
            _UserData = userData;
            _FormatInformation = formatInformation;
            // The command's bool argument becomes rootOnly, so callers can choose between the root
            // value alone and the full tree.
            EvaluateCommand = new AsyncCommand<bool>(ExecuteEvaluateAsync, CanExecuteEvaluate);
        }

        public IAsyncCommand EvaluateCommand { get; }

        public ExpressionPreviewTreeItemViewModel Result
        {
            get => _Result;
            private set => Set(ref _Result, value, nameof(Result));
        }

        public CommonAcceptingNode Tree
        {
            get => _Tree;
            set
            {
                // The result is cleared only when the stored tree actually changes, so the view
                // never pairs a new tree with values from an old one.
                if (Set(ref _Tree, value, nameof(Tree)))
                {
                    Result = null;
                }
            }
        }

        public bool IsRunning
        {
            get => _IsRunning;
            private set => Set(ref _IsRunning, value, nameof(IsRunning));
        }

        /// <summary>
        /// The command parameter is ignored; evaluation is offered whenever a tree is set.
        /// </summary>
        private bool CanExecuteEvaluate(bool a)
        {
            return _Tree != null;
        }

        /// <summary>
        /// With rootOnly set, only the root item is built and evaluated, and child nodes are not
        /// visited.
        /// </summary>
        private async Task ExecuteEvaluateAsync(bool rootOnly = false)
        {
            // A call made while a run is active, or with no tree, returns at once instead of being
            // queued.
            if (IsRunning || _Tree == null)
            {
                return;
            }

            IsRunning = true;
            Result = null;

            // The tree is captured so the background builder works on one fixed instance even if
            // Tree is replaced during the run.
            var tree = _Tree;
            var builder = new TreeBuilder(Model, _UserData, _FormatInformation, rootOnly);
            // Evaluation runs on a thread-pool thread; the builder reaches the engine through
            // SystemExpressionEngine.ThreadInstance, which is the instance for the thread it runs
            // on.
            await Task.Run(() => builder.Run(tree));
            // If Tree was replaced while the task ran, the finished result belongs to the old tree
            // and is dropped; the setter has already cleared Result.
            if (ReferenceEquals(_Tree, tree))
            {
                Result = builder.Result;
            }

            IsRunning = false;
        }

        /// <summary>
        /// Visitor that mirrors the accepting-node tree as item view models; each explicit Accept
        /// forwards to a typed Handle overload that decides whether a node gets its own item.
        /// </summary>
        private class TreeBuilder : IAcceptingNodeVisitor
        {
            private readonly ISystemVarCollection _SystemVarCollection;
            private readonly object _UserData;
            private readonly FormatInformations _RootFormatInformation;
            private readonly FormatInformations _GeneralFormatInformation;
            /// <summary>
            /// The top item is the parent that new items are attached to; HandleDefault pushes an
            /// item around the visit of its node's children.
            /// </summary>
            private readonly Stack<ExpressionPreviewTreeItemViewModel> _ItemStack = new Stack<ExpressionPreviewTreeItemViewModel>();
            private readonly bool _RootOnly;
            /// <summary>
            /// Pending literal text merged from consecutive string nodes, together with the
            /// character span from the first node's start to the last node's stop; null means
            /// nothing is pending.
            /// </summary>
            private string _CurrentText;
            private int _CurrentTextStartIndex;
            private int _CurrentTextStopIndex;

            public TreeBuilder(ISystemVarCollection systemVarCollection, object userData,
                FormatInformations formatInformation, bool rootOnly = false)
            {
                _SystemVarCollection = systemVarCollection;
                _UserData = userData;
                _RootFormatInformation = formatInformation;
                // Shares only the provider of the root format, so nested values get provider-based
                // formatting without the root's other settings; a null root format yields a null
                // provider here.
                _GeneralFormatInformation = new FormatInformations(_RootFormatInformation?.Provider);
                _RootOnly = rootOnly;
            }

            public ExpressionPreviewTreeItemViewModel Result { get; private set; }

            private bool HandleChildren(CommonAcceptingNode node)
            {
                return HandleChildren(node, this);
            }

            /// <summary>
            /// Visits each child that is a CommonAcceptingNode and skips the rest. It always
            /// returns true, so Handle overloads can return its result directly.
            /// </summary>
            private static bool HandleChildren(CommonAcceptingNode node, IAcceptingNodeVisitor visitor)
            {
                for (var i = 0; i < node.ChildCount; i++)
                {
                    if (node.GetChild(i) is CommonAcceptingNode child)
                    {
                        child.Visit(visitor);
                    }
                }

                return true;
            }

            private string Evaluate(CommonAcceptingNode node, out ExpressionPreviewTreeItemViewModel.NodeValueKind kind)
            {
                return Evaluate(node, _GeneralFormatInformation, out kind);
            }

            /// <summary>
            /// Classifies the evaluated value: null gives "null" with kind Null, strings are quoted
            /// as String, and other values are converted to text and marked Number when that text
            /// parses as a double. For example, 3.5 under a culture that formats it as "3,5" still
            /// parses, because NumberStyles.Any allows group separators. The value is classified
            /// Number and "3,5" is shown unchanged, since the parse only picks the kind.
            /// </summary>
            private string Evaluate(CommonAcceptingNode node, FormatInformations formatInformation, out ExpressionPreviewTreeItemViewModel.NodeValueKind kind)
            {
                kind = ExpressionPreviewTreeItemViewModel.NodeValueKind.Normal;

                try
                {
                    // Evaluates the whole subtree rooted at node, not just the node's own token.
                    var value = SystemExpressionEngine.ThreadInstance.Eval(_SystemVarCollection, _UserData, formatInformation, node, out var sysVar);

                    if (value == null)
                    {
                        kind = ExpressionPreviewTreeItemViewModel.NodeValueKind.Null;
                        return "null";
                    }

                    // Strings are quoted and their line breaks are replaced so the value stays on
                    // one display line.
                    if (value is string str)
                    {
                        kind = ExpressionPreviewTreeItemViewModel.NodeValueKind.String;
                        return "\"" + ReplaceLineBreaks(str) + "\"";
                    }

                    // A conversion that yields no string shows as empty text rather than failing.
                    var text = TypeTools.ConvertValue(value, SystemVarDataType.String, formatInformation) as string ?? string.Empty;

                    if (double.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out var number))
                    {
                        kind = ExpressionPreviewTreeItemViewModel.NodeValueKind.Number;

                        // Infinities are shown as ∞ or -∞ whatever text the conversion produced
                        // for them.
                        if (double.IsPositiveInfinity(number))
                        {
                            return "∞";
                        }

                        if (double.IsNegativeInfinity(number))
                        {
                            return "-∞";
                        }

                        return text;
                    }
                    else
                    {
                        // Text that does not parse as a number keeps the kind Normal.
                        return ReplaceLineBreaks(text);
                    }
                }
                catch (Exception ex)
                {
                    kind = ExpressionPreviewTreeItemViewModel.NodeValueKind.Error;
                    return ex.Message;
                }
            }

            private static string ReplaceLineBreaks(string text)
            {
                // "\r\n" is replaced first so a CRLF pair becomes one arrow instead of two;
                // "a\r\nb" becomes "a↩b".
                return text.Replace("\r\n", "↩").Replace("\r", "↩").Replace("\n", "↩");
            }

            /// <summary>
            /// Emits pending text as a quoted String child of the current parent. It does not clear
            /// the pending text; HandleChunk, the root-chunks handler and the math-node handler
            /// reset it.
            /// </summary>
            private void HandleAddTextNode()
            {
                if (_CurrentText != null)
                {
                    var text = "\"" + ReplaceLineBreaks(_CurrentText) + "\"";
                    // Stop indices are inclusive, so the length is stop minus start plus one; text
                    // spanning 4 to 9 gives Range(4, 6).
                    var range = new Range(_CurrentTextStartIndex, _CurrentTextStopIndex - _CurrentTextStartIndex + 1);

                    _ItemStack.Peek().Children.Add(new ExpressionPreviewTreeItemViewModel
                    {
                        Value = text,
                        ValueKind = ExpressionPreviewTreeItemViewModel.NodeValueKind.String,
                        Range = range
                    });
                }
            }

            /// <summary>
            /// Returns true when every child is one of the three literal text node types; a node
            /// with no child list counts as all-text.
            /// </summary>
            private static bool HasOnlyTextChildren(CommonAcceptingNode node)
            {
                return node.Children?.All(child => child
                           is AcceptingStringNode
                           or AcceptingStrongStringNode
                           or AcceptingFreeQuoteNode)
                       ?? true;
            }

            #region ExpressionVisualizer.ExpressionVisitor

            /// <summary>
            /// An empty chunk adds an empty-string item. A chunk mixing text with other nodes is
            /// shown as a "+" concatenation whose value is the whole chunk. A chunk of text alone
            /// is walked directly so its string nodes merge, and the merged text is then flushed.
            /// </summary>
            private bool HandleChunk(CommonAcceptingNode node)
            {
                _CurrentText = null;

                if (node.Children == null || node.Children.Count == 0)
                {
                    HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                    {
                        Value = "\"\"",
                        ValueKind = ExpressionPreviewTreeItemViewModel.NodeValueKind.String
                    });
                }

                if (node.Children?.Count > 1 && !HasOnlyTextChildren(node))
                {
                    // handle like + operation
                    HandleOperation(node, "+");
                }
                else
                {
                    HandleChildren(node);
                }

                HandleAddTextNode();
                return true;
            }

            /// <summary>
            /// Takes the range from the node unless the item already has one, attaches the item to
            /// the current parent, and makes it the parent while the node's children are visited.
            /// Push and pop are paired, so the stack depth is the same after the call as before.
            /// </summary>
            private bool HandleDefault(CommonAcceptingNode node, ExpressionPreviewTreeItemViewModel customItem)
            {
                if (!customItem.Range.HasValue && ExpressionTreeHelper.TryNodeToRange(node, out var range))
                {
                    customItem.Range = range;
                }

                _ItemStack.Peek().Children.Add(customItem);
                _ItemStack.Push(customItem);
                HandleChildren(node);
                _ItemStack.Pop();
                return true;
            }

            /// <summary>
            /// The name is the given symbol, or else the node's own text, and the value is the
            /// evaluated result of the whole operation.
            /// </summary>
            private bool HandleOperation(CommonAcceptingNode node, string customCharacter = null)
            {
                return HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                {
                    Name = customCharacter ?? node.Text,
                    Kind = ExpressionPreviewTreeItemViewModel.NodeKind.Operation,
                    Value = Evaluate(node, out var kind),
                    ValueKind = kind
                });
            }

            /// <summary>
            /// The first string node starts the pending text and records its start. Later ones
            /// append their text and move the stop. For example, "ab" at 0..1 followed by "cd" at
            /// 2..3 gives "abcd" with Range(0, 4) when flushed.
            /// </summary>
            private bool HandleString(CommonAcceptingNode node)
            {
                if (_CurrentText == null)
                {
                    _CurrentTextStartIndex = node.TokenList[node.TokenStartIndex].StartIndex;
                    _CurrentTextStopIndex = node.TokenList[node.TokenStopIndex].StopIndex;
                    _CurrentText = node.Text;
                }
                else
                {
                    _CurrentTextStopIndex = node.TokenList[node.TokenStopIndex].StopIndex;
                    _CurrentText += node.Text;
                }

                return HandleChildren(node);
            }

            private bool Handle(AcceptingChunksNode node)
            {
                return HandleChunk(node);
            }

            /// <summary>
            /// Same steps as HandleChunk, except that a mixed root chunk becomes an operation item
            /// with no name instead of "+".
            /// </summary>
            private bool Handle(AcceptingRootChunksNode node)
            {
                _CurrentText = null;

                if (node.Children == null || node.Children.Count == 0)
                {
                    HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                    {
                        Value = "\"\"",
                        ValueKind = ExpressionPreviewTreeItemViewModel.NodeValueKind.String
                    });
                }

                if (node.Children?.Count > 1 && !HasOnlyTextChildren(node))
                {
                    // handle like + operation
                    HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                    {
                        Kind = ExpressionPreviewTreeItemViewModel.NodeKind.Operation,
                        Value = Evaluate(node, out var kind),
                        ValueKind = kind
                    });
                }
                else
                {
                    HandleChildren(node);
                }

                HandleAddTextNode();
                return true;
            }

            /// <summary>
            /// The name comes from a leading id child, or from a dollar-id child with its first
            /// character dropped, or else from the localized "Unknown" text.
            /// </summary>
            private bool Handle(AcceptingFunctionNode node)
            {
                var idNode = node.GetChild(0) as AcceptingIdNode;
                var dollarIdNode = node.GetChild(0) as AcceptingDollarIdNode;

                var item = new ExpressionPreviewTreeItemViewModel
                {
                    Name = idNode?.Text ?? dollarIdNode?.Text.Substring(1) ?? ResourceHelper.Get<ExpressionPreviewTreeViewModel>("Unknown"),
                    Kind = ExpressionPreviewTreeItemViewModel.NodeKind.Function,
                    Value = Evaluate(node, out var kind),
                    ValueKind = kind
                };

                return HandleDefault(node, item);
            }

            private bool Handle(AcceptingStrongChunkNode node)
            {
                return HandleChunk(node);
            }

            private bool Handle(AcceptingStringNode node)
            {
                return HandleString(node);
            }

            private bool Handle(AcceptingStrongStringNode node)
            {
                return HandleString(node);
            }

            /// <summary>
            /// Identifiers get no item of their own; their text is shown by the function or
            /// property item that contains them.
            /// </summary>
            private bool Handle(AcceptingIdNode node)
            {
                return HandleChildren(node);
            }

            private bool Handle(AcceptingIntNode node)
            {
                return HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                {
                    Value = Evaluate(node, out var kind),
                    ValueKind = kind
                });
            }

            private bool Handle(AcceptingFloatNode node)
            {
                return HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                {
                    Value = Evaluate(node, out var kind),
                    ValueKind = kind
                });
            }

            /// <summary>
            /// A variant list carries only a name and no value; its elements are visited and appear
            /// beneath it.
            /// </summary>
            private bool Handle(AcceptingVariantListNode node)
            {
                return HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                {
                    Name = "[ .. ]"
                });
            }

            private bool Handle(AcceptingPlusNode node)
            {
                return HandleOperation(node);
            }

            /// <summary>
            /// A minus with one child is unary. It becomes a single leaf item holding the evaluated
            /// value, and its operand is not visited, so "-5" appears as one item valued -5. With
            /// two children it is a binary operation.
            /// </summary>
            private bool Handle(AcceptingMinusNode node)
            {
                if (node.ChildCount == 1)
                {
                    var nodeValueKind = new ExpressionPreviewTreeItemViewModel()
                    {
                        Value = Evaluate(node, out var kind),
                        ValueKind = kind,
                        Range = ExpressionTreeHelper.NodeToRange(node)
                    };

                    _ItemStack.Peek().Children.Add(nodeValueKind);
                    return true;
                }

                return HandleOperation(node);
            }

            private bool Handle(AcceptingTimesNode node)
            {
                return HandleOperation(node, "×");
            }

            private bool Handle(AcceptingExpoNode node)
            {
                return HandleOperation(node, "xʸ");
            }

            private bool Handle(AcceptingDivNode node)
            {
                return HandleOperation(node, "÷");
            }

            private bool Handle(AcceptingModNode node)
            {
                return HandleOperation(node);
            }

            private bool Handle(AcceptingDollarIdNode node)
            {
                return HandleChildren(node);
            }

            /// <summary>
            /// The name is the localized "Property" format filled with the first identifier's text,
            /// or with "Unknown" if there is none.
            /// </summary>
            private bool Handle(AcceptingPropertyNode node)
            {
                var firstIdChild = node.GetChild(0) as AcceptingIdNode;

                var item = new ExpressionPreviewTreeItemViewModel
                {
                    Name = ResourceHelper.Format<ExpressionPreviewTreeViewModel>("Property", firstIdChild?.Text ?? ResourceHelper.Get<ExpressionPreviewTreeViewModel>("Unknown")) ?? "",
                    Value = Evaluate(node, out var kind),
                    ValueKind = kind
                };

                return HandleDefault(node, item);
            }

            private bool Handle(AcceptingParameterListNode node)
            {
                return HandleChildren(node);
            }

            /// <summary>
            /// Pending text is flushed before the embedded expression so that items keep source
            /// order. An empty math node shows as null. Afterwards the pending text is cleared, so
            /// text after the expression starts a new item.
            /// </summary>
            private bool Handle(AcceptingMathNode node)
            {
                HandleAddTextNode();

                if (node.ChildCount == 0)
                {
                    HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                    {
                        Value = "null",
                        ValueKind = ExpressionPreviewTreeItemViewModel.NodeValueKind.Null
                    });
                }
                else
                {
                    HandleChildren(node);
                }

                _CurrentText = null;
                return true;
            }

            private bool Handle(AcceptingGroupNode node)
            {
                return HandleChildren(node);
            }

            private bool Handle(AcceptingFreeQuoteNode node)
            {
                return HandleString(node);
            }

            /// <summary>
            /// The second child is evaluated on its own to put the index into the item's name; for
            /// example, an index that evaluates to 2 passes " 2" to the "ElementAt" format. Its
            /// value kind is ignored, so a failing index shows its error message in the name.
            /// </summary>
            private bool Handle(AcceptingIndexNode node)
            {
                var indexString = "";

                if (node.GetChild(1) is CommonAcceptingNode index)
                {
                    indexString = " " + Evaluate(index, out _);
                }

                var item = new ExpressionPreviewTreeItemViewModel()
                {
                    Name = ResourceHelper.Format<ExpressionPreviewTreeViewModel>("ElementAt", indexString),
                    Value = Evaluate(node, out var kind),
                    ValueKind = kind
                };

                return HandleDefault(node, item);
            }

            private bool Handle(AcceptingTNullNode node)
            {
                return HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                {
                    Value = "null",
                    ValueKind = ExpressionPreviewTreeItemViewModel.NodeValueKind.Null
                });
            }

            /// <summary>
            /// Named by the node's text, with the value of the whole conditional expression.
            /// </summary>
            private bool Handle(AcceptingIfNode node)
            {
                return HandleDefault(node, new ExpressionPreviewTreeItemViewModel
                {
                    Name = node.Text,
                    Value = Evaluate(node, out var kind),
                    ValueKind = kind
                });
            }

            #endregion ExpressionVisualizer.ExpressionVisitor

            /// <summary>
            /// Builds and evaluates the root item with the caller's format information. The stack
            /// is then reset to contain only that item, so every top-level item becomes one of its
            /// children. In root-only mode the result is this single item.
            /// </summary>
            public void Run(CommonAcceptingNode rootNode)
            {
                Result = new ExpressionPreviewTreeItemViewModel
                {
                    Name = rootNode.Text,
                    Value = Evaluate(rootNode, _RootFormatInformation, out var kind),
                    ValueKind = kind,
                    Range = ExpressionTreeHelper.NodeToRange(rootNode),
                };

                _ItemStack.Clear();
                _ItemStack.Push(Result);

                if (!_RootOnly)
                {
                    rootNode.Visit(this);
                }
            }

            /// <summary>
            /// Holds no work; Run clears the stack itself before each walk.
            /// </summary>
            public void Reset()
            {
            }

            /// <summary>
            /// Each Accept ignores the visiting mode and forwards the node to its typed Handle
            /// overload.
            /// </summary>
            bool IAcceptingNodeVisitor.Accept(AcceptingRootChunksNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingChunksNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingStrongChunkNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingFunctionNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingVariantListNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingStringNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingStrongStringNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingIdNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingIntNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingFloatNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingPlusNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            /// <summary>
            /// Forwards to the minus handler, which chooses between a unary leaf item and a binary
            /// operation by child count.
            /// </summary>
            bool IAcceptingNodeVisitor.Accept(AcceptingMinusNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingTimesNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingExpoNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingDivNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingModNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingDollarIdNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingPropertyNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingParameterListNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            /// <summary>
            /// Math nodes go through the handler that flushes pending text before the expression
            /// and clears it afterwards.
            /// </summary>
            bool IAcceptingNodeVisitor.Accept(AcceptingMathNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingGroupNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingFreeQuoteNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingIndexNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            bool IAcceptingNodeVisitor.Accept(AcceptingTNullNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }

            /// <summary>
            /// Conditional nodes get an item named by their text, evaluated as a whole before their
            /// children are visited.
            /// </summary>
            bool IAcceptingNodeVisitor.Accept(AcceptingIfNode acceptingNode, VisitingMode mode)
            {
                return Handle(acceptingNode);
            }
        }
    }
}

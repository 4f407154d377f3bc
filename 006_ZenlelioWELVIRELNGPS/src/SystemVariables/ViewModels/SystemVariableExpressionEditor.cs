/*
 * Holds the text of an expression being edited, together with the state derived from it: the
 * parsed tree, any error range and message, and the node and function node picked from the current
 * selection. Setting Expression to new text discards everything derived from the old text, while
 * changing Selection only clears the picked nodes. Parse must therefore run again after edits, and
 * DetectFirstSelectableNode after Parse and after selection changes. Parse caches its result:
 * while Tree is non-null it only reports the stored error state. The Insert methods rewrite a
 * range of Expression with a variable call, which is wrapped in "${...}" outside math areas, and
 * then put the caret into the new text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Formatting;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels
{
    public class SystemVariableExpressionEditor : INotifyPropertyChanged
    {
        #region Properties

        private string _Expression = string.Empty;
        public string Expression
        {
            get { return _Expression; }
            // Any new text invalidates the tree, the errors and the selected nodes. Set returns
            // false for an unchanged string, so assigning the same text keeps the cached parse.
            set { if (Set(ref _Expression, value)) ClearResults(true); }
        }

        /// <summary>
        /// Starts true. While it is set, DetectFirstSelectableNode ignores Selection and only
        /// accepts an expression that is a single function call.
        /// </summary>
        private bool _IsSingleVariableMode = true;
        public bool IsSingleVariableMode
        {
            get => _IsSingleVariableMode;
            set => Set(ref _IsSingleVariableMode, value);
        }

        private Range _Selection;
        public Range Selection
        {
            get { return _Selection; }
            // A moved selection keeps the parse results but drops the nodes chosen for the old
            // selection.
            set { if (Set(ref _Selection, value)) ClearResults(false); }
        }

        private CommonAcceptingNode _Tree;
        public CommonAcceptingNode Tree
        {
            get { return _Tree; }
            private set { Set(ref _Tree, value); }
        }

        private CommonAcceptingNode _SelectedNode;
        public CommonAcceptingNode SelectedNode
        {
            get { return _SelectedNode; }
            private set { Set(ref _SelectedNode, value); }
        }

        private AcceptingFunctionNode _SelectedFunctionNode;
        public AcceptingFunctionNode SelectedFunctionNode
        {
            get { return _SelectedFunctionNode; }
            private set { Set(ref _SelectedFunctionNode, value); }
        }

        /// <summary>
        /// True when the common node of the selection is a parameter list with no children. It
        /// steers which range InsertVariableWithReplace overwrites.
        /// </summary>
        private bool _IsEmptyFunction;
        public bool IsEmptyFunction
        {
            get { return _IsEmptyFunction; }
            private set { Set(ref _IsEmptyFunction, value); }
        }

        /// <summary>
        /// Null when the last parse found no error that could be located; Parse sets ErrorText
        /// together with it.
        /// </summary>
        private Range? _ErrorRange;
        public Range? ErrorRange
        {
            get { return _ErrorRange; }
            private set { Set(ref _ErrorRange, value); }
        }

        private string _ErrorText;
        public string ErrorText
        {
            get { return _ErrorText; }
            private set { Set(ref _ErrorText, value); }
        }

        #endregion

        #region Public Functions

        public void SelectAll()
        {
            // Spans the whole text, so "a+b" gives Range(0, 3).
            Selection = new Range(0, Expression.Length);
        }

        public bool Parse()
        {
            // A non-null Tree means the text has not changed since the last parse, because every
            // change to Expression resets Tree, so the stored error state is reused. After a
            // failed parse Tree stays null, and each call parses again.
            if (Tree != null)
                return !ErrorRange.HasValue;

            Range? errorRange = null;
            string errorText = null;

            try
            {
                Tree = ExpressionParser.Parse(Expression);

                // The parser can return a tree whose nodes still carry errors. The first one found
                // depth-first supplies the error range and text, but only if the node can be
                // mapped to a range.
                CommonAcceptingNode errorNode = SearchForErrorNode(Tree);
                if (errorNode != null && ExpressionTreeHelper.TryNodeToRange(errorNode, out Range range))
                {
                    errorRange = range;
                    errorText = errorNode.Error;
                }
            }
            catch (LanguageException ex)
            {
                // Ensures a failed parse leaves no tree, even if the exception came after Tree was
                // assigned above.
                Tree = null;

                // The exception gives a line and a column, which become a character offset and a
                // one-character error range. An unknown column leaves no error range, and Parse
                // still returns false.
                int offset = GetOffsetFromPosition(ex.Position);

                if (offset > -1)
                {
                    errorRange = new Range(offset, 1);
                    errorText = ex.ToString();
                }
            }
            catch (Exception)
            {
                // Any other exception is swallowed, and Parse returns false with no error range or
                // text.
                Tree = null;
            }

            // The selected nodes belong to the old tree, so they are reset here, and
            // DetectFirstSelectableNode has to run afterwards.
            ErrorRange = errorRange;
            ErrorText = errorText;
            SelectedFunctionNode = null;
            SelectedNode = null;
            IsEmptyFunction = false;

            return Tree != null && !errorRange.HasValue;
        }

        private int GetOffsetFromPosition(Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation.PositionInformation position)
        {
            // character position is unknown
            if (position.Position < 0)
            {
                return -1;
            }

            int offset = 0;
            int currentLine = 0;

            // keep the number of lines skipped
            for (; offset < _Expression.Length && currentLine < position.Line; offset++)
            {
                var character = _Expression[offset];

                if (character == '\n' || character == '\r')
                {
                    // Looks past the break: for "\r\n" the offset stays after the '\n', so both
                    // characters count as one line; otherwise it steps back and the loop increment
                    // moves past the single break.
                    offset++;

                    // if we find a "\n" after a "\r", we don't want to put the offset after the end of this (just a method to handle cross-platform newline or mixed newlines)
                    if (offset >= _Expression.Length || character != '\r' || _Expression[offset] != '\n')
                    {
                        offset--;
                    }

                    currentLine++;
                }
            }

            return offset + position.Position;
        }

        /// <summary>
        /// full is true for text changes, which drop everything derived from the text, and false
        /// for selection changes, which drop only the selected nodes.
        /// </summary>
        private void ClearResults(bool full)
        {
            SelectedNode = null;
            SelectedFunctionNode = null;
            IsEmptyFunction = false;

            if (full)
            {
                Tree = null;
                ErrorRange = null;
                ErrorText = null;
            }
        }

        public void InsertVariable(string variableName, IEnumerable<string> values)
        {
            // Takes the text with the selected range removed, as it will look around the insertion
            // point, and asks whether Selection.Start lies in a math area. There the call goes in
            // bare; elsewhere it is wrapped in "${...}".
            bool useSystemVariable = ExpressionTreeHelper.IsIndexInMathArea(ReplaceText(_Expression, _Selection), Selection.Start);

            string variable = variableName + ValuesToParameterExpression(values);
            if (!useSystemVariable)
            {
                variable = "${" + variable + "}";
            }

            var currentRange = Selection;
            UpdateExpression(currentRange, variable);
            // The caret lands after the inserted call, or before the closing brace when the call
            // is wrapped. Inserting "X" with values ["1","2"] at offset 4 outside math gives
            // "${X(1, 2)}" (10 chars) and a caret at 4 + 10 - 1 = 13.
            Selection = new Range(currentRange.Start + variable.Length - (useSystemVariable ? 0 : 1), 0);
        }

        /// <summary>
        /// Picks what to overwrite. The whole selected node is used when one is selected, the mode
        /// is not function-only and no empty parameter list is under the caret. Otherwise the
        /// enclosing function call is used, and otherwise only the current Selection.
        /// </summary>
        public void InsertVariableWithReplace(string variableName, IEnumerable<string> values, bool replaceFunctionOnly = false)
        {
            bool useSystemVariable = true;
            Range range = Selection;

            if (SelectedNode != null && !replaceFunctionOnly && !IsEmptyFunction)
            {
                // A selected math node is replaced by a call wrapped in "${...}", and any other
                // selected node by a bare call.
                useSystemVariable = !(SelectedNode is AcceptingMathNode);

                // The node's range comes from its first and last tokens; StopIndex is inclusive,
                // hence the + 1. Tokens spanning characters 5 to 9 give Range(5, 5).
                int startPosition = SelectedNode.TokenList[SelectedNode.TokenStartIndex].StartIndex;
                int stopPosition = SelectedNode.TokenList[SelectedNode.TokenStopIndex].StopIndex;
                range = new Range(startPosition, stopPosition - startPosition + 1);
            }
            else if (SelectedFunctionNode != null && (replaceFunctionOnly || !IsEmptyFunction))
            {
                int startPosition = SelectedFunctionNode.TokenList[SelectedFunctionNode.TokenStartIndex].StartIndex;
                int stopPosition = SelectedFunctionNode.TokenList[SelectedFunctionNode.TokenStopIndex].StopIndex;
                range = new Range(startPosition, stopPosition - startPosition + 1);
            }
            else
            {
                // With no node to replace, the text at Selection is overwritten and the call is
                // always wrapped.
                useSystemVariable = false;
            }

            string variable = variableName + ValuesToParameterExpression(values);
            if (!useSystemVariable)
            {
                variable = "${" + variable + "}";
            }

            UpdateExpression(range, variable);
            Selection = new Range(range.Start + variable.Length - (useSystemVariable ? 0 : 1), 0);
        }

        public void InsertVariableWithWrap(string variableName, IEnumerable<string> values)
        {
            bool useSystemVariable;
            Range range = Selection;

            if (SelectedNode != null)
            {
                useSystemVariable = !(SelectedNode is AcceptingMathNode);

                int startPosition = SelectedNode.TokenList[SelectedNode.TokenStartIndex].StartIndex;
                int stopPosition = SelectedNode.TokenList[SelectedNode.TokenStopIndex].StopIndex;
                range = new Range(startPosition, stopPosition - startPosition + 1);

                // The node's current text becomes the first argument and, when values were given,
                // takes the place of the first of them. Node text "a+b" with values ["x","y"]
                // gives arguments ["a+b","y"].
                var newValues = values.ToList();

                newValues.Insert(0, _Expression.Substring(range.Start, range.Length));
                if (newValues.Count > 1)
                {
                    newValues.RemoveAt(1);
                }

                values = newValues;
            }
            else
            {
                // Without a selected node nothing is wrapped, and the call replaces Selection
                // inside "${...}".
                useSystemVariable = false;
            }

            string variable = variableName + ValuesToParameterExpression(values);
            if (!useSystemVariable)
            {
                variable = "${" + variable + "}";
            }

            UpdateExpression(range, variable);
            Selection = new Range(range.Start + variable.Length - (useSystemVariable ? 0 : 1), 0);
        }

        /// <summary>
        /// Keeps the formatted text of the first index arguments of the selected function call and
        /// rewrites the whole call through InsertVariableWithReplace in function-only mode. f(a, b,
        /// c) with index 1 becomes f(a), and index 0 gives the bare name f, because no values
        /// produce no parentheses.
        /// </summary>
        public void RemoveParameter(int index)
        {
            // Child 0 must be an id node that holds the function name. If it is not, or no
            // function is selected, nothing happens.
            string variableName = ((SelectedFunctionNode?.GetChild(0) as AcceptingIdNode)?.Text);

            if (variableName == null)
            {
                return;
            }

            var newValues = ExtractValues(SelectedFunctionNode.GetChild(1) as AcceptingParameterListNode).Take(index).ToList();

            InsertVariableWithReplace(variableName, newValues, true);
        }
        #endregion
        #region Private Functions

        /// <summary>
        /// The range must lie within text, or Substring throws. "abcdef" with Range(2, 3) and "X"
        /// gives "abXf".
        /// </summary>
        private static string ReplaceText(string text, Range range, string replace = "")
        {
            string expStart = text.Substring(0, range.Start);
            string expEnd = text.Substring(range.Start + range.Length);

            return expStart + replace + expEnd;
        }

        private void UpdateExpression(Range range, string text)
        {
            // Goes through the Expression setter, so every insertion discards the parse results
            // and needs a new Parse.
            Expression = ReplaceText(_Expression, range, text);
        }

        /// <summary>
        /// Null and empty sequences both give an empty string, so no parentheses are added.
        /// Otherwise the values are joined with ", " inside parentheses, so ["1","2"] gives "(1,
        /// 2)".
        /// </summary>
        private static string ValuesToParameterExpression(IEnumerable<string> values)
        {
            if (values == null)
            {
                return string.Empty;
            }

            System.Collections.Generic.IEnumerator<string> valueEnumerator = values.GetEnumerator();

            StringBuilder builder = new StringBuilder();
            while (valueEnumerator.MoveNext())
            {
                if (builder.Length == 0)
                {
                    builder.Append('(');
                }
                else
                {
                    builder.Append(", ");
                }

                builder.Append(valueEnumerator.Current);
            }
            valueEnumerator.Dispose();

            if (builder.Length > 0)
            {
                builder.Append(')');
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns the first error node of the current tree in depth-first order, or null when
        /// there is no tree or no error.
        /// </summary>
        public CommonAcceptingNode SearchForError()
        {
            return SearchForErrorNode(Tree);
        }

        /// <summary>
        /// Pre-order search: a node's own error wins over those of its children, which are visited
        /// left to right. Children that are not accepting nodes are skipped.
        /// </summary>
        private static CommonAcceptingNode SearchForErrorNode(CommonAcceptingNode node)
        {
            if (node != null)
            {
                if (node.Error != null)
                {
                    return node;
                }

                for (int i = 0; i < node.ChildCount; i++)
                {
                    if ((node.GetChild(i) as CommonAcceptingNode) is CommonAcceptingNode childNode)
                    {
                        var errorNode = SearchForErrorNode(childNode);
                        if (errorNode != null)
                            return errorNode;
                    }
                }
            }

            return null;
        }
        #endregion

        #region "Property change"
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns whether the value changed, so callers clear derived results only on a real
        /// change.
        /// </summary>
        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Works on the current Tree, so it belongs after Parse. In single-variable mode the whole
        /// expression must be one function call, which becomes both selected nodes. Otherwise the
        /// nodes at the start and end of the selection are found, their common ancestor is climbed
        /// to the first selectable node, and the nearest enclosing function of that node is taken.
        /// </summary>
        public void DetectFirstSelectableNode()
        {
            if (_IsSingleVariableMode)
            {
                SelectedFunctionNode = GetSingleFunction();
                SelectedNode = SelectedFunctionNode;

                // Don't care. There can't be empty expression functions.
                IsEmptyFunction = false;
            }
            else
            {
                var start = ExpressionTreeHelper.FindNode(Tree, Selection.Start);

                CommonAcceptingNode end = start;
                if (Selection.Length > 0)
                {
                    end = ExpressionTreeHelper.FindNode(Tree, Selection.Start + Selection.Length);
                }

                CommonAcceptingNode common = ExpressionTreeHelper.FindCommonNode(start, end);

                SelectedNode = FindFirstSelectableNode(common);
                SelectedFunctionNode = FindFirstFunctionNode(SelectedNode);
                // Tests the common node before any climbing, so an empty parameter list under the
                // caret is detected even though FindFirstSelectableNode climbs past it.
                IsEmptyFunction = common is AcceptingParameterListNode parameterListNode &&
                                  parameterListNode.ChildCount == 0;
            }
        }

        /// <summary>
        /// Returns the function node that ExpressionTreeHelper.FindNode finds only when it is the
        /// sole child of a math node that is itself the sole child of the root. Any surrounding
        /// text or second chunk gives null.
        /// </summary>
        public AcceptingFunctionNode GetSingleFunction()
        {
            AcceptingFunctionNode idNode = ExpressionTreeHelper.FindNode<AcceptingFunctionNode>(Tree);

            if (idNode == null)
            {
                return null;
            }

            if (idNode.Parent is AcceptingMathNode math && math.ChildCount == 1 && math.Parent is AcceptingRootChunksNode root &&
                root.ChildCount == 1)
            {
                return idNode;
            }

            return null;
        }

        /// <summary>
        /// Climbs toward the root and skips ids, dollar ids, strong strings, parameter lists and
        /// math nodes. A chunks node or any other node type is returned. A string node yields its
        /// parent unless that parent is the root, and reaching the root or running out of parents
        /// yields null.
        /// </summary>
        private static CommonAcceptingNode FindFirstSelectableNode(CommonAcceptingNode node)
        {
            while (node != null)
            {
                if (node is AcceptingIdNode || node is AcceptingDollarIdNode || node is AcceptingStrongStringNode ||
                    node is AcceptingParameterListNode || node is AcceptingMathNode)
                {
                    node = node.Parent as CommonAcceptingNode;
                    continue;
                }

                if (node is AcceptingChunksNode)
                {
                    return node;
                }

                if (node is AcceptingStringNode stringNode)
                {
                    var parent = stringNode.Parent as CommonAcceptingNode;
                    if (!(parent is AcceptingRootChunksNode))
                    {
                        return parent;
                    }

                    return null;
                }

                if (node is AcceptingRootChunksNode)
                {
                    return null;
                }

                return node;
            }

            return null;
        }

        /// <summary>
        /// Returns the node itself when it is a function node, otherwise its nearest function
        /// ancestor, or null.
        /// </summary>
        private static AcceptingFunctionNode FindFirstFunctionNode(CommonAcceptingNode node)
        {
            while (node != null)
            {
                var functionNode = node as AcceptingFunctionNode;
                if (functionNode != null)
                {
                    return functionNode;
                }

                node = node.Parent as CommonAcceptingNode;
            }

            return null;
        }

        /// <summary>
        /// Lazily formats each accepting child of the parameter list with ScriptFormater. A null
        /// list yields nothing, because comparing i with a null count is false.
        /// </summary>
        private static IEnumerable<string> ExtractValues(AcceptingParameterListNode parametersNode)
        {
            for (var i = 0; i < parametersNode?.ChildCount; i++)
            {
                if (parametersNode?.GetChild(i) is CommonAcceptingNode child)
                {
                    yield return new ScriptFormater().Run(child);
                }
            }
        }
    }
}

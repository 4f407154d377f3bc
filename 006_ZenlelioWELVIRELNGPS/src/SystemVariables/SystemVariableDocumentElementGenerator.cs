/*
 * Finds the system variables used in an expression so the editor can show each usage as one
 * element. Initialize parses the document and stores every usage with its tree node, sorted by
 * line and column, or an empty array if anything fails. NextElementAfterOffset then picks the
 * first stored usage whose name starts at or after an offset and returns its start, its length and
 * a new ElementViewModel. Initialize must run first, because the stored array is null until then.
 * The view model works out the display name, description and length from the node, swallowing
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Antlr.Runtime;
using Antlr.Runtime.Tree;

using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.VariableExtraction;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    public class SystemVariableDocumentElementGenerator : IDocumentElementGenerator
    {
        /// <summary>
        /// Wraps one variable usage; child 0 of the node is the name token and an optional child 1
        /// is the argument list.
        /// </summary>
        public class ElementViewModel : ViewModelBase<SystemVar>
        {
            public ElementViewModel(SystemVar model, ITree node)
                : base(model)
            {
                // The outer catch swallows any failure, so properties keep what was set before it
                // and stay 0 or null if never reached.
                try
                {
                    Length = GetVariableNameLength(node);

                    var args = new object[0];
                    if (node.ChildCount > 1)
                    {
                        var extractionVisitor = new ParameterLiteralsExtractionVisitor();
                        extractionVisitor.Run((CommonAcceptingNode)node.GetChild(1));
                        // Length grows to cover the arguments only when literals were extracted;
                        // otherwise it covers just the name.
                        if (extractionVisitor.ParameterLiterals?.Count > 0)
                        {
                            args = extractionVisitor.ParameterLiterals.ToArray();
                            Length = GetVariableWithArgumentsLength(node);
                        }
                    }

                    // Text built from the argument literals is preferred; a blank result falls
                    // back to Title, then to Name.
                    Name = Model.GetDescriptionText(args);
                    if (string.IsNullOrWhiteSpace(Name))
                    {
                        Name = string.IsNullOrWhiteSpace(Model.Title) ? Model.Name : Model.Title;
                    }
                    Description = string.IsNullOrEmpty(Model.Title) ? Model.Name : Model.Title;
                    try
                    {
                        // If the explanation cannot be generated, Description stays the title or
                        // name alone.
                        Description = Description + "\r\n\r\n" + SystemExpressionEngine.GenerateExplain(Model, true);
                    }
                    catch
                    {

                    }
                }
                catch
                {

                }
            }

            public string Name { get; }
            public string Description { get; }
            public int Length { get; }

            private static int GetVariableNameLength(ITree tree)
            {
                var variableNameNode = (CommonTree)tree.GetChild(0);

                // Token indices are inclusive, so a name from 10 to 14 is 5 characters long.
                return variableNameNode.Token.StopIndex - variableNameNode.Token.StartIndex + 1;
            }

            private static int GetVariableWithArgumentsLength(ITree tree)
            {
                if (tree.ChildCount == 1)
                {
                    return GetVariableNameLength(tree);
                }

                var variableNameNode = (CommonTree)tree.GetChild(0);

                var argumentsNode = (AcceptingParameterListNode)tree.GetChild(1);
                // The stop index of the argument list's last token ends the span; a name starting
                // at 10 with that token ending at 17 gives 8.
                var lastTokenIndex = argumentsNode.TokenList[argumentsNode.TokenStopIndex].StopIndex;

                return lastTokenIndex - variableNameNode.Token.StartIndex + 1;
            }
        }

        private readonly ISystemVarCollection _SystemVariables;
        /// <summary>
        /// Usages with their nodes in document order; null until Initialize has run.
        /// </summary>
        private KeyValuePair<SystemVar, CommonAcceptingNode>[] _Variables;

        public SystemVariableDocumentElementGenerator(ISystemVarCollection systemVariables)
        {
            _SystemVariables = systemVariables;
        }

        private static int GetVariableOffset(ITree tree)
        {
            return ((CommonTree)tree.GetChild(0)).Token.StartIndex;
        }

        public void Initialize(string document)
        {
            try
            {
                var root = SystemExpressionEngine.ThreadInstance.Parse(document, parsePsSystemVariables: true);

                _Variables =
                    (from variable in SystemExpressionEngine.ExtractSystemVariableUsage(root, _SystemVariables)
                     orderby variable.Value.Line, variable.Value.CharPositionInLine
                     select variable).ToArray();
            }
            catch
            {
                _Variables = new KeyValuePair<SystemVar, CommonAcceptingNode>[0];
            }
        }

        public object NextElementAfterOffset(int offset, out int start, out int length)
        {
            start = -1;
            length = -1;
            // Linear search; because of the sort, the first match is the earliest usage in the
            // text at or after the offset, and -1 means none is left.
            var index = _Variables.IndexOf(var => GetVariableOffset(var.Value) >= offset);
            if (index == -1)
            {
                return null;
            }
            var elementData = _Variables[index];

            start = GetVariableOffset(elementData.Value);
            var viewModel = new ElementViewModel(elementData.Key, elementData.Value);
            length = viewModel.Length;

            return viewModel;
        }
    }
}

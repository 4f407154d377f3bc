/*
 * Scans parsed system expressions for function calls. One path collects the calls of known system
 * variables; the other collects the integer attribute keys passed to attribute-reading variables.
 * The string entry points parse the text with the thread's expression engine and return an empty
 * list when parsing gives no tree. The tree entry points walk every node depth-first and record a
 * match whenever a function node's first child is an identifier of interest. Results keep the
 * order in which the calls appear and keep duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    public static class SystemVarExpressionHelper
    {
        #region Fields

        /// <summary>
        /// Variable names whose first argument is taken as an attribute key.
        /// </summary>
        public static readonly ISet<string> AttributeVarNames = new HashSet<string>
        {
            "Qdb.Part",
            "Qdb.Characteristic",
            "Qdb.Measurement",
            "Qdb.MeasurementValue",
            "Localization.AttributeKey.Description",
            "Qdb.ReferenceMeasurement.Measurement",
            "Qdb.ReferenceMeasurement.Value",
            "Qdb.EditableMeasurement.Value",
            "Qdb.EditableMeasurement.Measurement",
            "Qdb.SearchCriteriaAttribute",
            "Qdb.MeasurementValueForFirstCharacteristic"
        };

        #endregion

        #region Methods

        public static IList<SystemVar> FindVariablesInExpression(string expression, IEnumerable<SystemVar> variables)
        {
            if (expression == null) throw new ArgumentNullException("expression");

            var rootNode = SystemExpressionEngine.ThreadInstance.Parse(expression, false);

            return rootNode != null ? FindVariablesInExpressionTree(rootNode, variables) : new List<SystemVar>();
        }

        public static IList<SystemVar> FindVariablesInExpressionTree(ITree tree, IEnumerable<SystemVar> variables)
        {
            if (tree == null) throw new ArgumentNullException("tree");

            IList<string> usedVariables = new List<string>();
            // The set gives fast name lookups during the walk. The final step maps each found name
            // back to the first SystemVar with that exact name, so a name used twice appears twice
            // in the result.
            var variableNames = new HashSet<string>(variables.Select(v => v.Name));
            FindVariablesInExpressionTreeInternal(tree, variableNames, ref usedVariables);
            return usedVariables.Select(n => variables.FirstOrDefault(v => string.Equals(n, v.Name))).ToList();
        }
        
        public static IList<ushort> FindAttributesInExpression(string expression)
        {
            if (expression == null) throw new ArgumentNullException("expression");

            var rootNode = SystemExpressionEngine.ThreadInstance.Parse(expression, false);

            return rootNode != null ? FindAttributesInExpressionTree(rootNode) : new List<ushort>();
        }

        public static IList<ushort> FindAttributesInExpressionTree(ITree tree)
        {
            if (tree == null) throw new ArgumentNullException("tree");

            IList<ushort> attributeKeys = new List<ushort>();

            FindAttributesInExpressionTreeInternal(tree, ref attributeKeys);

            return attributeKeys;
        }

        private static void FindVariablesInExpressionTreeInternal(ITree tree, HashSet<string> variables, ref IList<string> usedVariables)
        {
            if (tree == null) throw new ArgumentNullException("tree");
            if (variables == null) throw new ArgumentNullException("variables");
            if (usedVariables == null) throw new ArgumentNullException("usedVariables");

            // Leaf nodes are skipped, since a function call node always has at least its
            // identifier child.
            if (tree.ChildCount > 0)
            {
                if (tree is AcceptingFunctionNode)
                {
                    var idNode = tree.GetChild(0) as AcceptingIdNode;

                    if (idNode != null && variables.Contains(idNode.Text))
                    {
                        usedVariables.Add(idNode.Text);
                    }
                }
                
                // Children are searched even after a match, so nested calls are found too. In
                // "F(G())" both F and G are listed, F first.
                for (int i = 0; i < tree.ChildCount; i++)
                {
                    FindVariablesInExpressionTreeInternal(tree.GetChild(i), variables, ref usedVariables);
                }
            }
        }

        private static void FindAttributesInExpressionTreeInternal(ITree tree, ref IList<ushort> attributeKeys)
        {
            if (tree == null) throw new ArgumentNullException("tree");
            if (attributeKeys == null) throw new ArgumentNullException("attributeKeys");

            if (tree.ChildCount > 0)
            {
                if (tree is AcceptingFunctionNode)
                {
                    var idNode = tree.GetChild(0) as AcceptingIdNode;
                    
                    if (idNode != null && AttributeVarNames.Contains(idNode.Text))
                    {
                        // The key must be a literal integer as the first parameter. For
                        // "Qdb.Part(1003)" the node is found and yields 1003, while a computed
                        // argument gives no int node and is ignored.
                        var intNode = (tree.GetChild(1) as AcceptingParameterListNode)?.GetChild(0) as AcceptingIntNode;

                        // TryParse drops literals outside the ushort range, such as 70000, without
                        // throwing.
                        if (intNode != null && ushort.TryParse(intNode.Token.Text, out var attributeKey))
                        {
                            attributeKeys.Add(attributeKey);
                        }
                    }
                }

                for (int i = 0; i < tree.ChildCount; i++)
                {
                    FindAttributesInExpressionTreeInternal(tree.GetChild(i), ref attributeKeys);
                }
            }
        }

        #endregion
    }
}

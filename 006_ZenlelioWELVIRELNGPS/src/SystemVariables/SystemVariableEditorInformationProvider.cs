/*
 * Puts completion, highlighting and element generation for one system-variable collection behind a
 * single object that implements all three editor interfaces and forwards each call to the matching
 * part. Each part is built in the constructor from the provider's SystemVariables collection; the
 * highlight colors and the optional connected-elements provider go only to the highlighting
 * definition. The parts' own call order still applies: Initialize must run before
 * NextElementAfterOffset, and a start offset from GetClosestAutoCompletionStartOffset is what
 * GetAutoCompletionData expects.
 */
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    public class SystemVariableEditorInformationProvider : IAutoCompletionGenerator, IHighlightingDefinition, IDocumentElementGenerator
    {
        private readonly IAutoCompletionGenerator _AutoCompletionGenerator;
        private readonly IHighlightingDefinition _HighlightingDefinition;
        private readonly IDocumentElementGenerator _DocumentElementGenerator;

        public SystemVariableEditorInformationProvider(ISystemVarCollectionProvider systemVarCollectionProvider,
                                                       System.Windows.Media.Color[] highlightColors,
                                                       IConnectedElementsProvider connectedElementsProvider = null)
        {
            // SystemVariables is read from the provider once for each part, at construction only,
            // so later changes to that property are not seen.
            _AutoCompletionGenerator = new SystemVariableAutoCompletionGenerator(systemVarCollectionProvider.SystemVariables);
            _HighlightingDefinition = new SystemVariableHighlightingDefinition(systemVarCollectionProvider.SystemVariables, highlightColors, connectedElementsProvider);
            _DocumentElementGenerator = new SystemVariableDocumentElementGenerator(systemVarCollectionProvider.SystemVariables);
        }

        public int GetClosestAutoCompletionStartOffset(string expression, int caretOffset)
        {
            return _AutoCompletionGenerator.GetClosestAutoCompletionStartOffset(expression, caretOffset);
        }

        public System.Collections.Generic.IEnumerable<ICSharpCode.AvalonEdit.CodeCompletion.ICompletionData> GetAutoCompletionData(string expression, int startOffset)
        {
            return _AutoCompletionGenerator.GetAutoCompletionData(expression, startOffset);
        }

        public void Initialize(string document)
        {
            _DocumentElementGenerator.Initialize(document);
        }

        public object NextElementAfterOffset(int offset, out int start, out int length)
        {
            return _DocumentElementGenerator.NextElementAfterOffset(offset, out start, out length);
        }

        public HighlightingRuleSet RuleSet => _HighlightingDefinition.RuleSet;
    }
}

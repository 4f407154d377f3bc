/*
 * Supplies completion entries for an expression editor: it finds where the word under the caret
 * starts, then lists system-variable entries followed by four keyword entries. The system-variable
 * entries are built on the first request from the non-legacy variables, one entry per name, and
 * kept in a list for later requests. Choosing an entry replaces the typed segment; a variable with
 * parameters also gets "()" with the caret moved back one character. GetAutoCompletionData reads
 * the character before startOffset, so it needs an offset of at least 1, such as a non-negative
 * result of GetClosestAutoCompletionStartOffset.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    public class SystemVariableAutoCompletionGenerator : IAutoCompletionGenerator
    {
        #region Images
        /// <summary>
        /// Frozen image copies can be shared by every entry and used from any thread; keyword
        /// entries use the general image, variable entries the function image.
        /// </summary>
        private static readonly ImageSource FunctionImage = (ImageSource)new BitmapImage(new Uri("pack://application:,,,/UI;component/Images/16px/function.png")).GetAsFrozen();
        private static readonly ImageSource GeneralImage = (ImageSource)new BitmapImage(new Uri("pack://application:,,,/UI;component/Images/16px/resource_material.png")).GetAsFrozen();
        #endregion

        private readonly ISystemVarCollection _SystemVarCollection;
        /// <summary>
        /// Cache of variable entries, filled by CheckGenerateSystemVariableCompletionData; since
        /// emptiness is the only test, a collection with no non-legacy variables leaves it empty
        /// and it is rebuilt on each request.
        /// </summary>
        private readonly IList<SystemVariableCompletionData> _SystemVariableCompletionDatas = new List<SystemVariableCompletionData>();

        public SystemVariableAutoCompletionGenerator(ISystemVarCollection systemVarCollection)
        {
            _SystemVarCollection = systemVarCollection ?? throw new ArgumentNullException(nameof(systemVarCollection));
        }

        /// <summary>
        /// Keyword entry whose shown text, inserted text and description are all the same word.
        /// </summary>
        private class CompletionData : ICompletionData
        {
            public CompletionData(string name)
            {
                Text = name;
                Description = name;
            }

            public ImageSource Image => GeneralImage;

            public string Text { get; }

            public object Content => Text;

            public object Description { get; }

            public double Priority => 1.0;

            public void Complete(TextArea textArea, ISegment completionSegment, EventArgs e)
            {
                textArea.Document.Replace(completionSegment, Text);
            }
        }

        private class SystemVariableCompletionData : ICompletionData
        {
            /// <summary>
            /// The group holds every variable sharing one name; sorting by parameter count puts the
            /// one with the most parameters first, and its name and HasParameters stand for the
            /// whole group (GroupBy never yields an empty group).
            /// </summary>
            public SystemVariableCompletionData(IEnumerable<SystemVar> variableGroup)
            {
                var variables = variableGroup.OrderByDescending(v => v.ParameterInfos.Length).ToArray();
                HasParameters = variables[0].HasParameters;
                Text = variables[0].Name;
                Description = CreateDescription(variables);
            }

            private string CreateDescription(SystemVar[] variables)
            {
                var primaryVariable = variables[0];

                var builder = new StringBuilder(primaryVariable.Name);
                if (HasParameters)
                {
                    builder.Append("( ");
                    for (var i = 0; i < primaryVariable.ParameterInfos.Length; i++)
                    {
                        if (i > 0)
                        {
                            builder.Append(", ");
                        }
                        // A parameter is bracketed as optional when some variable in the group has
                        // exactly i parameters, so it can stop before this one; with variants of 2
                        // and 3 parameters a, b, c the text is "Name( a, b, [c] )".
                        var optional = variables.Any(v => v.ParameterInfos.Length == i);
                        if (optional)
                        {
                            builder.Append("[");
                        }
                        var parameterInfo = primaryVariable.ParameterInfos[i];
                        builder.Append(parameterInfo.Name);
                        if (optional)
                        {
                            builder.Append("]");
                        }
                    }
                    builder.Append(" )");
                }
                // Two line breaks leave a blank line between the signature and the title.
                builder.AppendLine();
                builder.AppendLine();
                builder.Append(primaryVariable.Title);

                return builder.ToString();
            }

            public ImageSource Image => FunctionImage;

            public string Text { get; }

            public object Content => Text;

            public object Description { get; }

            public double Priority => 1.0;

            public bool HasParameters { get; }

            public void Complete(TextArea textArea, ISegment completionSegment, EventArgs e)
            {
                var text = Text;

                if (HasParameters)
                {
                    text += "()";
                }

                textArea.Document.Replace(completionSegment, text);

                if (HasParameters)
                {

                    // Moves the caret back one character, which puts it between the inserted
                    // parentheses when it sits right after the replaced text.
                    textArea.Caret.Offset--;
                }
            }
        }

        private static bool IsValidStartCharacter(char c)
        {
            return char.IsLetter(c);
        }

        private static bool IsValidNonStartCharacter(char c)
        {
            return c == '.' || char.IsLetterOrDigit(c);
        }

        /// <summary>
        /// Walks back from the caret over letters, digits and dots; at the first other character it
        /// returns the position after it if that position holds a letter. For "1+ab.c" with the
        /// caret at 6 the walk stops on '+' and returns 3; when the helper says the caret is
        /// outside a math area, -1 comes back at once.
        /// </summary>
        public int GetClosestAutoCompletionStartOffset(string expression, int caretOffset)
        {
            if (!ExpressionTreeHelper.IsIndexInMathArea(expression, caretOffset))
            {
                return -1;
            }

            for (var i = caretOffset; i > 0; i--)
            {
                if (!IsValidNonStartCharacter(expression[i - 1]))
                {
                    // With the caret right after a separator, as in "1+" at 2, the position is
                    // past the end; a word starting with a digit or dot also gives -1.
                    if (i >= expression.Length || !IsValidStartCharacter(expression[i]))
                    {
                        return -1;
                    }

                    return i;
                }
            }

            return -1;
        }

        public IEnumerable<ICompletionData> GetAutoCompletionData(string expression, int startOffset)
        {
            // After a '$' only variables without parameters are offered; the keywords are still
            // appended.
            var onlyParameterless = expression[startOffset - 1] == '$';

            CheckGenerateSystemVariableCompletionData();

            foreach (var completionData in _SystemVariableCompletionDatas.Where(v => !onlyParameterless || !v.HasParameters))
            {
                yield return completionData;
            }
            yield return new CompletionData("if");
            yield return new CompletionData("then");
            yield return new CompletionData("else");
            yield return new CompletionData("null");
        }

        private void CheckGenerateSystemVariableCompletionData()
        {
            if (_SystemVariableCompletionDatas.Count > 0)
            {
                return;
            }

            // Legacy variables are left out; grouping by name merges variants of one variable into
            // one entry.
            foreach (var group in _SystemVarCollection.Where(v => !v.IsLegacySystemVar).GroupBy(v => v.Name))
            {
                _SystemVariableCompletionDatas.Add(new SystemVariableCompletionData(group));
            }
        }
    }
}

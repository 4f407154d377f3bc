// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor.IAutoCompletionGenerator:
// gives the completion entries for the text at the caret.
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.CodeCompletion;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor
{
	public interface IAutoCompletionGenerator
	{
		/// <summary>Where the word being completed starts, for the caret at <paramref name="caretOffset"/>.</summary>
		int GetClosestAutoCompletionStartOffset(string expression, int caretOffset);

		IEnumerable<ICompletionData> GetAutoCompletionData(string expression, int startOffset);
	}
}

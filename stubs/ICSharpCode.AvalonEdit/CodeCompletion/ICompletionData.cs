// Stand-in for the outside interface ICSharpCode.AvalonEdit.CodeCompletion.ICompletionData: one entry of a completion list.
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
	public interface ICompletionData
	{
		ImageSource Image { get; }

		string Text { get; }

		object Content { get; }

		object Description { get; }

		double Priority { get; }

		/// <summary>Puts the entry into the text in place of the segment that was typed.</summary>
		void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
	}
}

// Stand-in for the outside class ICSharpCode.AvalonEdit.Editing.TextArea: the editing area of an editor, which holds the document.
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
	public class TextArea : Control
	{
		public TextDocument Document { get; set; } = new TextDocument();

		public Caret Caret { get; } = new Caret();
	}
}

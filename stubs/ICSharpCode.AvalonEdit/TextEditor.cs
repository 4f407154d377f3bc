// Stand-in for the outside control ICSharpCode.AvalonEdit.TextEditor: a text editor; the stand-in keeps the document
// and a selection and does the clipboard commands on them.
using System;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
	/// <summary>
	/// Keeps the selection in its own two properties, apart from the TextArea and its Caret, which
	/// this stub never moves; in AvalonEdit the selection belongs to the TextArea.
	/// </summary>
	public class TextEditor : Control
	{
		public TextEditor()
		{
			TextArea = new TextArea();
		}

		public TextArea TextArea { get; }

		public TextDocument Document => TextArea.Document;

		public string Text
		{
			get => Document.Text;
			set
			{
				Document.Text = value;
				SelectionStart = Math.Min(SelectionStart, Document.TextLength);
				SelectionLength = 0;
			}
		}

		public int SelectionStart { get; set; }

		public int SelectionLength { get; set; }

		public string SelectedText => Document.Text.Substring(SelectionStart, SelectionLength);

		public bool WordWrap { get; set; }

		public void SelectAll()
		{
			SelectionStart = 0;
			SelectionLength = Document.TextLength;
		}

		public void Copy()
		{
			if (SelectionLength > 0)
				Clipboard.SetText(SelectedText);
		}

		public void Cut()
		{
			Copy();
			ReplaceSelection(string.Empty);
		}

		public void Paste()
		{
			if (Clipboard.ContainsText())
				ReplaceSelection(Clipboard.GetText());
		}

		private void ReplaceSelection(string text)
		{
			Document.Replace(SelectionStart, SelectionLength, text);
			SelectionStart += text.Length;
			SelectionLength = 0;
		}
	}
}

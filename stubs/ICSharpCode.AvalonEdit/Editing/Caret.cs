// Stand-in for the outside class ICSharpCode.AvalonEdit.Editing.Caret: the position of the caret in the text.
namespace ICSharpCode.AvalonEdit.Editing
{
	public class Caret
	{
		/// <summary>The offset of the caret in the document.</summary>
		public int Offset { get; set; }
	}
}

// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor.IDocumentRangeHighlighter
// and the class DocumentHighlightRange: marked parts of the text of an expression editor.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor
{
	public interface IDocumentRangeHighlighter
	{
		/// <summary>Raised when the marked parts change.</summary>
		event EventHandler Changed;

		IEnumerable<DocumentHighlightRange> GenerateRanges();
	}

	public class DocumentHighlightRange
	{
		public int Start { get; set; }

		public int Length { get; set; }

		/// <summary>The color of a frame around the part, if any.</summary>
		public Color? Border { get; set; }

		public bool IsBold { get; set; }

		public bool IsSquigglyUnderlined { get; set; }

		public string ToolTip { get; set; }
	}
}

// Stand-in for the outside classes ICSharpCode.AvalonEdit.Rendering.DocumentColorizingTransformer and
// VisualLineElement: colors parts of the lines of a document; Colorize runs over every line and yields the colored parts.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
	public abstract class DocumentColorizingTransformer
	{
		private List<VisualLineElement> _Elements;

		/// <summary>Colors the lines of the document and returns the parts that got properties.</summary>
		public IReadOnlyList<VisualLineElement> Colorize(TextDocument document)
		{
			_Elements = new List<VisualLineElement>();
			foreach (var line in document.Lines)
				ColorizeLine(line);

			var result = _Elements;
			_Elements = null;
			return result;
		}

		protected abstract void ColorizeLine(DocumentLine line);

		/// <summary>Applies the action to the part of the current line between the two offsets.</summary>
		protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
		{
			if (startOffset > endOffset)
				throw new ArgumentOutOfRangeException(nameof(startOffset));

			var element = new VisualLineElement(startOffset, endOffset - startOffset);
			action(element);
			_Elements?.Add(element);
		}
	}

	public class VisualLineElement
	{
		public VisualLineElement(int offset, int length)
		{
			Offset = offset;
			Length = length;
		}

		public int Offset { get; }

		public int Length { get; }

		public VisualLineElementTextRunProperties TextRunProperties { get; } = new VisualLineElementTextRunProperties();
	}

	public class VisualLineElementTextRunProperties
	{
		public Brush ForegroundBrush { get; private set; }

		public void SetForegroundBrush(Brush brush)
		{
			ForegroundBrush = brush;
		}
	}
}

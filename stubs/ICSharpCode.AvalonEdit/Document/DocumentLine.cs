// Stand-in for the outside class ICSharpCode.AvalonEdit.Document.DocumentLine: one line of a document.
namespace ICSharpCode.AvalonEdit.Document
{
	public sealed class DocumentLine : ISegment
	{
		public DocumentLine(int lineNumber, int offset, int length, int delimiterLength)
		{
			LineNumber = lineNumber;
			Offset = offset;
			Length = length;
			DelimiterLength = delimiterLength;
		}

		/// <summary>The number of the line, counted from 1.</summary>
		public int LineNumber { get; }

		public int Offset { get; }

		/// <summary>The length without the line delimiter.</summary>
		public int Length { get; }

		public int EndOffset => Offset + Length;

		/// <summary>The length of the delimiter that ends the line (0 for the last line).</summary>
		public int DelimiterLength { get; }
	}
}

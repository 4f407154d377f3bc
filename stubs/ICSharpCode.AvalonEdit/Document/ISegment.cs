// Stand-in for the outside interface ICSharpCode.AvalonEdit.Document.ISegment: a part of a text, by offset and length.
namespace ICSharpCode.AvalonEdit.Document
{
	public interface ISegment
	{
		int Offset { get; }

		int Length { get; }

		int EndOffset { get; }
	}
}

// Stand-in for the outside struct Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor.Range: a part of an expression, by start and length.
namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor
{
	public struct Range
	{
		public Range(int start, int length)
		{
			Start = start;
			Length = length;
		}

		public int Start { get; }

		public int Length { get; }

		/// <summary>The index after the last character of the range.</summary>
		public int End => Start + Length;

		public override string ToString() => $"[{Start}, {End})";
	}
}

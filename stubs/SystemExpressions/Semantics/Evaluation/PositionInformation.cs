// Stand-in for the outside expression library: a place in an expression text.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation
{
	public struct PositionInformation
	{
		public static readonly PositionInformation Unknown = new PositionInformation(0, -1);

		public PositionInformation(int line, int position)
		{
			Line = line;
			Position = position;
		}

		/// <summary>
		/// The line, counted from 0.
		/// </summary>
		public int Line { get; }

		/// <summary>
		/// The character in the line, counted from 0; negative when unknown.
		/// </summary>
		public int Position { get; }
	}
}

// Stand-in for the outside struct Zenlelio.WELVIREL.PiWeb.Common.Strings.MatchRange: where a search hit lies in a text.
namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public struct MatchRange
	{
		public MatchRange(int start, int length)
		{
			Start = start;
			Length = length;
		}

		public int Start { get; }

		public int Length { get; }

		public int End => Start + Length;
	}
}

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
	/// <summary>
	/// Edge Types for line edge solution.
	/// </summary>
	public enum EdgeType
	{
		/// <summary>
		/// Unknown is last, so it is not the default value of 0; Start is.
		/// </summary>
		Start,
		Middle,
		End,
		Unknown
	}
}

namespace Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints
{
	/// <summary>
	/// Collects default connection point types.
	/// </summary>
	public enum DefaultConnectionPointType
	{
		/// <summary>
		/// The four sides take 0 to 3, Other is 4, and the corners take negative values, so the
		/// side and corner numbers never overlap.
		/// </summary>
		Top = 0,
		Left,
		Bottom,
		Right,
		Other = 4,
		TopLeft = -1,
		TopRight = -2,
		BottomRight = -3,
		BottomLeft = -4,
	}
}

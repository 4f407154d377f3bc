namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Collects default modification point types of an element.
	/// </summary>
	public enum DefaultModificationPointType
	{
		/// <summary>
		/// ElementBody is 0 and the following members count up in declaration order, so inserting a
		/// member renumbers those after it.
		/// </summary>
		ElementBody = 0,
		Top,
		Bottom,
		Right,
		Left,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		/// <summary>
		/// No modification point.
		/// </summary>
		None
	}
}

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Describes the coordinate system to use when fetching the bounding rectangle of an element.
	/// </summary>
	public enum BoundsReference
	{
		/// <summary>
		/// Returns the local bounds of a element in the coordinate system of an element.
		/// </summary>
		Local,
		/// <summary>
		/// Returns the local bounds of an element in the coordinate system of the parent element.
		/// </summary>
		Parent,
		/// <summary>
		/// Returns the true bounds of an element in page coordinates. The bounds include transformation properties of parent
		/// elements.
		/// </summary>
		Global
	}
}

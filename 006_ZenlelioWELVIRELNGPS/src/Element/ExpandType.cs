namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Defines whether an element keeps its size or expands.
	/// </summary>
	public enum ExpandType
	{
		/// <summary>
		/// Fixed is 0, which makes it the default for an uninitialized field.
		/// </summary>
		Fixed = 0,
		Expanding
	}
}

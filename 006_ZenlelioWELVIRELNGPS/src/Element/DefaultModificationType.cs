namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Collects default modification types of an element.
	/// </summary>
	public enum DefaultModificationType
	{
		/// <summary>
		/// Location is 0 and Size is 1 by declaration order.
		/// </summary>
		Location = 0,
		Size
	}
}

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// An element that draws with the pens, brushes and peaks of a pen magazine.
	/// </summary>
	public interface IPenMagazine
	{
		/// <summary>
		/// Gets the pens, brushes and peaks of the element.
		/// </summary>
		PenMagazine PenMagazine { get; }
	}
}

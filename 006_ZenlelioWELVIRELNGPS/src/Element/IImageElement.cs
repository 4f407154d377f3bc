namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Describes a reference to an image element.
	/// </summary>
	public interface IImageElement
	{
		/// <summary>
		/// Provides data to be shown in the referenced image element, and is los-less garbrage collected. Note: if you place <see cref="Image"/> inside for example a GroupElement, it will be
		/// serialized separately for each ImageElement inside the group, resulting in possible data duplication. This is
		/// intended behavior if GroupElement is not marked as reusable, but if it is, please consider moving
		/// <see cref="Image"/> outside (e.g. Header) to avoid saving image twice to the backend and losing performance in
		/// case of duplications.
		/// </summary>
		MemoryEfficientImage Image { get; set; }
	}
}

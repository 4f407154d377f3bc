namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Marks an element that lives only as a fixed child of a special container (its container
	/// creates and owns it): it may not be put into an ordinary <see cref="Container"/>, and it
	/// cannot be copied, cut or pasted on its own.
	/// </summary>
	public interface ISpecialContainerChildElement
	{
	}
}

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Common base class for all label element background styles.
	/// </summary>
	public abstract class ElementBackgroundStyle : ElementStyle
	{
		/// <summary>
		/// Only this assembly and subclasses can construct a background renderer.
		/// </summary>
		protected internal ElementBackgroundStyle()
		{
		}
	}
}

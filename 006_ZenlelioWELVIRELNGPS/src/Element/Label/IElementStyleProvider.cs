namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Provides a mechanism for creating ElementStyle instances for ILabelElement implementing elements.
	/// </summary>
	public interface IElementStyleProvider
	{
	    /// <summary>
	    /// Creates an instance of ElementStyle for the specified style definition.
	    /// </summary>
	    ElementStyle CreateStyle(ElementStyleDefinition styleDefinition);

	    /// <summary>
	    /// Creates an instance of ElementStyle for the specified predefined style.
	    /// </summary>
	    /// <remarks> See the <see cref="ElementStyle"/> class declaration for guidelines on how to create predefined styles.
	    /// </remarks>
	    T CreateStyle<T>(ElementStyleDefinition<T> styleDefinition)
	        where T : ElementStyle;
	}
}

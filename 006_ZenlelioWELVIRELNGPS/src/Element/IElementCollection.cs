namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Describes an object containing <see cref="Element"/>s.
	/// </summary>
  /// <remarks>
  /// This isn't a collection by itself, because we disallow direct modification of the collection.
  /// </remarks>
  public interface IElementCollection
  {
	  /// <summary>
	  /// Returns the children of the collection.
	  /// </summary>
	  ElementCollection Children { get; }

	  /// <summary>
	  /// Returns whether the children of the collection can be explored recursively.
	  /// </summary>
	  bool Explorable { get; }
	}
}

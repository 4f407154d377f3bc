using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Represents a point at which an element can be modified.
	/// </summary>
	public class ImageModificationPoint : ModificationPoint
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageModificationPoint"/> class.
		/// </summary>
		/// <param name="element">The element which is modified when using this modification point.</param>
		/// <param name="connPt"> Connection point of the <see cref="ImageElement"/>. </param>
		public ImageModificationPoint( ImageElement element, ImageConnectionPoint connPt ) :
			base( element, System.Windows.Input.Cursors.Cross )
		{
			// Only the ID is stored, so Location always reads the current position of the
			// connection point in the collection.
			ConnectionPointID = connPt.Id;
		}

		/// <summary>
		/// Returns the location of the modification point.
		/// </summary>
		public override UnitPoint Location => Element.ConnectionPoints[ ConnectionPointID ].GetLocation( Element );

		/// <summary>
		/// Gets the ID of the modified connection point. This is always one of the constants defined in ID classes of the element.
		/// </summary>
		/// <value>The ID of the modified connection point.</value>
		public int ConnectionPointID { get; }
	}
}

using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// <see cref="Modification"/> which applies to an image connection point.
	/// </summary>
	public class ImageModification : Modification
	{
		/// <summary>
		/// Diff between original and modified image connnection point.
		/// </summary>
		/// <param name="pt"> Image modification point. </param>
		/// <param name="context"> Context of this modification. </param>
		/// <param name="locationDelta"> Location Delta. </param>
		public ImageModification(ImageModificationPoint pt, Element[] context, Vector locationDelta) : base( pt, context ) => 
			LocationDelta = locationDelta;
		
		/// <summary>
		/// Location delta of the modification.
		/// </summary>
		public Vector LocationDelta { get; }
	}
}

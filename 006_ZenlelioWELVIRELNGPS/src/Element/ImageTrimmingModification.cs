using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// <see cref="Modification"/> which applies to an image trimming rectangle.
	/// </summary>
	public class ImageTrimmingModification : Modification
	{
		/// <summary>
		/// Diff between original and modified image connnection point.
		/// </summary>
		/// <param name="pt"> Image modification point. </param>
		/// <param name="context"> Context of this modification. </param>
		/// <param name="locationDelta"> Location Delta. </param>
		public ImageTrimmingModification( ImageTrimmingModificationPoint pt, Element[] context, Vector locationDelta ) : base( pt, context ) => 
			_LocationDelta = locationDelta;
		
		/// <summary>
		/// Diff between original and modified image connnection point.
		/// </summary>
		public Vector LocationDelta => _LocationDelta;

		/// <summary>
		/// This field is set only in the constructor, so the delta stays fixed for the life of the
		/// modification.
		/// </summary>
		private Vector _LocationDelta;
	}
}

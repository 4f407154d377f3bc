// Stand-in for the outside class Zenlelio.WELVIREL.Controls.Wpf.ToleranceColorBar: the colour scales of tolerance
// usage (in percent, as the CAD plot data gives it: 0 at the nominal, +-100 at the tolerance limits).
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.Controls.Wpf
{
	public class ToleranceColorBar
	{
		/// <summary>Blue at the lower limit, green at the nominal, red at the upper limit.</summary>
		public static ColorScale RedGreenBlueScale { get; } = new ColorScale( "RedGreenBlue", Colors.Gray, new[]
		{
			new ColorScaleEntry( -100f, Colors.Blue ),
			new ColorScaleEntry( 0f, Colors.Green ),
			new ColorScaleEntry( 100f, Colors.Red )
		} );

		/// <summary>Red at both limits, green at the nominal.</summary>
		public static ColorScale RedGreenRedScale { get; } = new ColorScale( "RedGreenRed", Colors.Gray, new[]
		{
			new ColorScaleEntry( -100f, Colors.Red ),
			new ColorScaleEntry( 0f, Colors.Green ),
			new ColorScaleEntry( 100f, Colors.Red )
		} );
	}
}

// Stand-in for the outside class Zenlelio.WELVIREL.Controls.Viewport3DConfiguration: which mouse buttons rotate,
// move and zoom a 3D view.
using System.Windows.Input;

namespace Zenlelio.WELVIREL.Controls
{
	public class Viewport3DConfiguration
	{
		/// <summary>The left button rotates, the middle one moves and the right one zooms.</summary>
		public static Viewport3DConfiguration Default { get; } = new Viewport3DConfiguration(MouseButton.Left, MouseButton.Middle, MouseButton.Right);

		public Viewport3DConfiguration(MouseButton trackButton, MouseButton translateButton, MouseButton zoomButton)
		{
			TrackButton = trackButton;
			TranslateButton = translateButton;
			ZoomButton = zoomButton;
		}

		public MouseButton TrackButton { get; }

		public MouseButton TranslateButton { get; }

		public MouseButton ZoomButton { get; }
	}
}

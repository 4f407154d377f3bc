// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Meshmodels.MeshModelProperties: how one mesh model of a CAD
// view is shown (visibility, colour, opacity, edge colour); null means the model's own value.
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	public sealed class MeshModelProperties
	{
		public static readonly MeshModelProperties Default = new MeshModelProperties( true, null, null, null );

		public MeshModelProperties( bool isVisible, Color? color, byte? opacity, Color? edgeColor )
		{
			IsVisible = isVisible;
			Color = color;
			Opacity = opacity;
			EdgeColor = edgeColor;
		}

		public bool IsVisible { get; }
		public Color? Color { get; }
		public byte? Opacity { get; }
		public Color? EdgeColor { get; }
	}
}

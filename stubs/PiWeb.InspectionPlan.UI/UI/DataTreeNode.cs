// Stand-in for the outside inspection plan UI library: the nodes of the inspection plan tree; gives the color that marks a category.
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI
{
	public static class DataTreeNode
	{
		/// <summary>The color of the category: the same name always gets the same color; no category gets transparent.</summary>
		public static Color GetCategoryColorWpf( string category )
		{
			if( string.IsNullOrEmpty( category ) )
				return Colors.Transparent;

			// a stable hash of the name (string.GetHashCode may differ between runs), taken as the hue
			var hash = 0;
			foreach( var c in category )
				hash = unchecked( hash * 31 + c );
			var hue = ( hash & 0x7fffffff ) % 360 / 60.0;
			var x = (byte)( 255 * ( 1 - System.Math.Abs( hue % 2 - 1 ) ) );
			switch( (int)hue )
			{
				case 0: return Color.FromRgb( 255, x, 0 );
				case 1: return Color.FromRgb( x, 255, 0 );
				case 2: return Color.FromRgb( 0, 255, x );
				case 3: return Color.FromRgb( 0, x, 255 );
				case 4: return Color.FromRgb( x, 0, 255 );
				default: return Color.FromRgb( 255, 0, x );
			}
		}
	}
}

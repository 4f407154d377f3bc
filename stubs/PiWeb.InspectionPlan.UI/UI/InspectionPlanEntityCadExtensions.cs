// Stand-in for the outside inspection plan UI library: the position and direction of a characteristic on the CAD model (and on a drawing), read from its attributes, and the interfaces of objects with such positions.
using System.Globalization;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>An object with a position on the CAD model.</summary>
	public interface IReadOnlyCadLocation
	{
		Point3D? GetCadLocation();

		Vector3D? GetCadDirection();
	}

	/// <summary>An object with a position on a drawing.</summary>
	public interface IReadOnlyDrawingTarget
	{
		System.Windows.Point? GetDrawingTarget();
	}

	public static class InspectionPlanEntityCadExtensions
	{
		/// <summary>The position on the part (the part coordinate), three numbers.</summary>
		private const ushort PartCoordinateKey = 2543;

		/// <summary>The normal of the surface at the position, three numbers.</summary>
		private const ushort SurfaceVectorKey = 2544;

		/// <summary>The position on the drawing, two numbers.</summary>
		private const ushort DrawingTargetKey = 2547;

		public static Point3D? GetCadLocation( this IInspectionPlanEntity entity )
		{
			var values = GetTriple( entity, PartCoordinateKey );
			return values == null ? (Point3D?)null : new Point3D( values[ 0 ], values[ 1 ], values[ 2 ] );
		}

		public static Vector3D? GetCadDirection( this IInspectionPlanEntity entity )
		{
			var values = GetTriple( entity, SurfaceVectorKey );
			return values == null ? (Vector3D?)null : new Vector3D( values[ 0 ], values[ 1 ], values[ 2 ] );
		}

		/// <summary>The position on the drawing, two numbers in the attribute <see cref="DrawingTargetKey"/> (a key chosen by this stand-in). (for the CAD data provider)</summary>
		public static System.Windows.Point? GetDrawingTarget( this IInspectionPlanEntity entity )
		{
			var values = GetNumbers( entity, DrawingTargetKey );
			return values == null || values.Length != 2 ? (System.Windows.Point?)null : new System.Windows.Point( values[ 0 ], values[ 1 ] );
		}

		/// <summary>The three numbers of the attribute, written in the invariant form and separated by blanks or semicolons; null where there are not three.</summary>
		private static double[] GetTriple( IInspectionPlanEntity entity, ushort key )
		{
			var values = GetNumbers( entity, key );
			return values != null && values.Length == 3 ? values : null;
		}

		/// <summary>The numbers of the attribute, written in the invariant form and separated by blanks or semicolons; null where the text is empty or holds something else.</summary>
		private static double[] GetNumbers( IInspectionPlanEntity entity, ushort key )
		{
			var text = entity?.GetString( key );
			if( string.IsNullOrWhiteSpace( text ) )
				return null;
			var parts = text.Split( new[] { ' ', ';', '\t' }, System.StringSplitOptions.RemoveEmptyEntries );
			var values = parts.Select( p => double.TryParse( p, NumberStyles.Float, CultureInfo.InvariantCulture, out var v ) ? v : double.NaN ).ToArray();
			return values.Any( double.IsNaN ) ? null : values;
		}
	}
}

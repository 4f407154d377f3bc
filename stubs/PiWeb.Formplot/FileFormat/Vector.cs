// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Vector and CoordinateSystem: a 3D
// vector of doubles and an origin with three axes.
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public sealed class Vector : IEquatable<Vector>
	{
		public Vector()
		{
		}

		public Vector( double x, double y, double z = 0 )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public static Vector operator +( Vector a, Vector b ) => new Vector( a.X + b.X, a.Y + b.Y, a.Z + b.Z );

		public Vector Clone() => new Vector( X, Y, Z );

		public bool Equals( Vector other ) => other != null && X.Equals( other.X ) && Y.Equals( other.Y ) && Z.Equals( other.Z );
		public override bool Equals( object obj ) => Equals( obj as Vector );
		public override int GetHashCode() => ( X.GetHashCode() * 397 ^ Y.GetHashCode() ) * 397 ^ Z.GetHashCode();

		public override string ToString() => string.Format( CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z );
	}

	public sealed class CoordinateSystem
	{
		public CoordinateSystem()
		{
		}

		public CoordinateSystem( Vector origin, Vector axis1, Vector axis2, Vector axis3 )
		{
			Origin = origin ?? new Vector();
			Axis1 = axis1 ?? new Vector( 1, 0, 0 );
			Axis2 = axis2 ?? new Vector( 0, 1, 0 );
			Axis3 = axis3 ?? new Vector( 0, 0, 1 );
		}

		public Vector Origin { get; set; } = new Vector();
		public Vector Axis1 { get; set; } = new Vector( 1, 0, 0 );
		public Vector Axis2 { get; set; } = new Vector( 0, 1, 0 );
		public Vector Axis3 { get; set; } = new Vector( 0, 0, 1 );

		public CoordinateSystem Clone() => new CoordinateSystem( Origin.Clone(), Axis1.Clone(), Axis2.Clone(), Axis3.Clone() );

		internal double[] GetValues() => new[] { Origin.X, Origin.Y, Origin.Z, Axis1.X, Axis1.Y, Axis1.Z, Axis2.X, Axis2.Y, Axis2.Z, Axis3.X, Axis3.Y, Axis3.Z };

		internal static CoordinateSystem FromValues( double[] v ) => new CoordinateSystem( new Vector( v[0], v[1], v[2] ), new Vector( v[3], v[4], v[5] ), new Vector( v[6], v[7], v[8] ), new Vector( v[9], v[10], v[11] ) );
	}
}

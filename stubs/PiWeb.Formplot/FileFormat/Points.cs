// Stand-in for the outside point classes of Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat, one per plot type.
namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	/// <summary>
	/// A point of a roundness plot: angle (radians) and radial deviation.
	/// </summary>
	public sealed class CirclePoint : Point<CirclePoint, CircleGeometry>
	{
		public CirclePoint()
		{
		}

		public CirclePoint( double angle, double deviation )
		{
			Angle = angle;
			Deviation = deviation;
		}

		public double Angle { get; set; }
		public double Deviation { get; set; }

		protected internal override double[] GetValues() => new[] { Angle, Deviation };

		protected internal override void SetValues( double[] values )
		{
			Angle = values[0];
			Deviation = values[1];
		}
	}

	/// <summary>
	/// A point of a cylindricity plot: angle (radians), height (relative to the cylinder height) and radial deviation.
	/// </summary>
	public sealed class CylinderPoint : Point<CylinderPoint, CylinderGeometry>
	{
		public CylinderPoint()
		{
		}

		public CylinderPoint( double angle, double height, double deviation )
		{
			Angle = angle;
			Height = height;
			Deviation = deviation;
		}

		public double Angle { get; set; }
		public double Height { get; set; }
		public double Deviation { get; set; }

		protected internal override double[] GetValues() => new[] { Angle, Height, Deviation };

		protected internal override void SetValues( double[] values )
		{
			Angle = values[0];
			Height = values[1];
			Deviation = values[2];
		}
	}

	/// <summary>
	/// A point of a straightness plot: position along the line (relative to its length) and deviation.
	/// </summary>
	public sealed class LinePoint : Point<LinePoint, LineGeometry>
	{
		public LinePoint()
		{
		}

		public LinePoint( double position, double deviation )
		{
			Position = position;
			Deviation = deviation;
		}

		public double Position { get; set; }
		public double Deviation { get; set; }

		protected internal override double[] GetValues() => new[] { Position, Deviation };

		protected internal override void SetValues( double[] values )
		{
			Position = values[0];
			Deviation = values[1];
		}
	}

	/// <summary>
	/// A point of a flatness plot: two plane coordinates (relative to the plane lengths) and deviation.
	/// </summary>
	public sealed class PlanePoint : Point<PlanePoint, PlaneGeometry>
	{
		public PlanePoint()
		{
		}

		public PlanePoint( double coordinate1, double coordinate2, double deviation )
		{
			Coordinate1 = coordinate1;
			Coordinate2 = coordinate2;
			Deviation = deviation;
		}

		public double Coordinate1 { get; set; }
		public double Coordinate2 { get; set; }
		public double Deviation { get; set; }

		protected internal override double[] GetValues() => new[] { Coordinate1, Coordinate2, Deviation };

		protected internal override void SetValues( double[] values )
		{
			Coordinate1 = values[0];
			Coordinate2 = values[1];
			Deviation = values[2];
		}
	}

	/// <summary>
	/// A point of a circle-in-profile plot: angle (radians) and deviation.
	/// </summary>
	public sealed class CircleInProfilePoint : Point<CircleInProfilePoint, CircleInProfileGeometry>
	{
		public CircleInProfilePoint()
		{
		}

		public CircleInProfilePoint( double angle, double deviation )
		{
			Angle = angle;
			Deviation = deviation;
		}

		public double Angle { get; set; }
		public double Deviation { get; set; }

		protected internal override double[] GetValues() => new[] { Angle, Deviation };

		protected internal override void SetValues( double[] values )
		{
			Angle = values[0];
			Deviation = values[1];
		}
	}

	/// <summary>
	/// A point of a pitch plot: position (index along the pitch) and deviation.
	/// </summary>
	public sealed class PitchPoint : Point<PitchPoint, PitchGeometry>
	{
		public PitchPoint()
		{
		}

		public PitchPoint( double position, double deviation )
		{
			Position = position;
			Deviation = deviation;
		}

		public double Position { get; set; }
		public double Deviation { get; set; }

		protected internal override double[] GetValues() => new[] { Position, Deviation };

		protected internal override void SetValues( double[] values )
		{
			Position = values[0];
			Deviation = values[1];
		}
	}

	/// <summary>
	/// A point of a Fourier plot: harmonic number and amplitude.
	/// </summary>
	public sealed class FourierPoint : Point<FourierPoint, EmptyGeometry>
	{
		public FourierPoint()
		{
		}

		public FourierPoint( uint harmonic, double amplitude )
		{
			Harmonic = harmonic;
			Amplitude = amplitude;
		}

		public uint Harmonic { get; set; }
		public double Amplitude { get; set; }

		protected internal override double[] GetValues() => new[] { Harmonic, Amplitude };

		protected internal override void SetValues( double[] values )
		{
			Harmonic = (uint)values[0];
			Amplitude = values[1];
		}
	}

	/// <summary>
	/// The point of a plot without points (a property file).
	/// </summary>
	public sealed class EmptyPoint : Point<EmptyPoint, EmptyGeometry>
	{
		protected internal override double[] GetValues() => new double[0];

		protected internal override void SetValues( double[] values )
		{
		}
	}

	/// <summary>
	/// A point on a 3D curve: position, surface direction and deviation along the direction.
	/// </summary>
	public abstract class CurvePointBase<TPoint, TGeometry> : Point<TPoint, TGeometry>
		where TPoint : CurvePointBase<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		protected CurvePointBase()
		{
		}

		protected CurvePointBase( Vector position, Vector direction, double deviation )
		{
			Position = position ?? new Vector();
			Direction = direction ?? new Vector();
			Deviation = deviation;
		}

		public Vector Position { get; set; } = new Vector();
		public Vector Direction { get; set; } = new Vector();
		public double Deviation { get; set; }

		protected internal override double[] GetValues() => new[] { Position.X, Position.Y, Position.Z, Direction.X, Direction.Y, Direction.Z, Deviation };

		protected internal override void SetValues( double[] values )
		{
			Position = new Vector( values[0], values[1], values[2] );
			Direction = new Vector( values[3], values[4], values[5] );
			Deviation = values[6];
		}
	}

	public sealed class CurvePoint : CurvePointBase<CurvePoint, CurveGeometry>
	{
		public CurvePoint()
		{
		}

		public CurvePoint( Vector position, Vector direction, double deviation ) : base( position, direction, deviation )
		{
		}
	}

	public sealed class FilletPoint : CurvePointBase<FilletPoint, FilletGeometry>
	{
		public FilletPoint()
		{
		}

		public FilletPoint( Vector position, Vector direction, double deviation ) : base( position, direction, deviation )
		{
		}
	}

	public sealed class FlushGapPoint : CurvePointBase<FlushGapPoint, FlushGapGeometry>
	{
		public FlushGapPoint()
		{
		}

		public FlushGapPoint( Vector position, Vector direction, double deviation ) : base( position, direction, deviation )
		{
		}
	}
}

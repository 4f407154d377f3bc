// Stand-in for the outside geometry classes of Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat, one per plot type.
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public sealed class EmptyGeometry : Geometry
	{
		protected internal override double[] GetValues() => new double[0];

		protected internal override void SetValues( double[] values )
		{
		}
	}

	public sealed class CircleGeometry : Geometry
	{
		public double Radius { get; set; }

		protected internal override double[] GetValues() => new[] { Radius };

		protected internal override void SetValues( double[] values ) => Radius = values[0];
	}

	public sealed class CylinderGeometry : Geometry
	{
		public double Radius { get; set; }
		public double Height { get; set; }

		protected internal override double[] GetValues() => new[] { Radius, Height };

		protected internal override void SetValues( double[] values )
		{
			Radius = values[0];
			Height = values[1];
		}
	}

	/// <summary>
	/// A line from Position along Direction with the given length.
	/// </summary>
	public sealed class LineGeometry : Geometry
	{
		public Vector Position { get; set; } = new Vector();
		public Vector Direction { get; set; } = new Vector( 1, 0, 0 );
		public double Length { get; set; }

		protected internal override double[] GetValues() => new[] { Position.X, Position.Y, Position.Z, Direction.X, Direction.Y, Direction.Z, Length };

		protected internal override void SetValues( double[] values )
		{
			Position = new Vector( values[0], values[1], values[2] );
			Direction = new Vector( values[3], values[4], values[5] );
			Length = values[6];
		}
	}

	/// <summary>
	/// A rectangular plane area with the side lengths Length1 and Length2.
	/// </summary>
	public sealed class PlaneGeometry : Geometry
	{
		public double Length1 { get; set; }
		public double Length2 { get; set; }

		protected internal override double[] GetValues() => new[] { Length1, Length2 };

		protected internal override void SetValues( double[] values )
		{
			Length1 = values[0];
			Length2 = values[1];
		}
	}

	/// <summary>
	/// A circle fitted into a profile: its radius, the two points where it touches the profile and the point of the largest gap.
	/// </summary>
	public sealed class CircleInProfileGeometry : Geometry
	{
		public double Radius { get; set; }
		public CircleInProfilePoint FirstTouchingPoint { get; set; }
		public CircleInProfilePoint SecondTouchingPoint { get; set; }
		public CircleInProfilePoint MaxGapPoint { get; set; }

		protected internal override double[] GetValues() => new[] { Radius };

		protected internal override void SetValues( double[] values ) => Radius = values[0];

		protected internal override void WriteExtra( XmlWriter writer )
		{
			WritePoint( writer, "FirstTouchingPoint", FirstTouchingPoint );
			WritePoint( writer, "SecondTouchingPoint", SecondTouchingPoint );
			WritePoint( writer, "MaxGapPoint", MaxGapPoint );
		}

		protected internal override void ReadExtra( XElement element )
		{
			FirstTouchingPoint = ReadPoint<CircleInProfilePoint>( element, "FirstTouchingPoint" );
			SecondTouchingPoint = ReadPoint<CircleInProfilePoint>( element, "SecondTouchingPoint" );
			MaxGapPoint = ReadPoint<CircleInProfilePoint>( element, "MaxGapPoint" );
		}

		protected override void CloneExtra( Geometry copy )
		{
			var circle = (CircleInProfileGeometry)copy;
			circle.FirstTouchingPoint = FirstTouchingPoint?.Clone();
			circle.SecondTouchingPoint = SecondTouchingPoint?.Clone();
			circle.MaxGapPoint = MaxGapPoint?.Clone();
		}
	}

	public enum DeviationTypes
	{
		TAN,
		RAD
	}

	public sealed class PitchGeometry : Geometry
	{
		/// <summary>
		/// Whether the deviations are tangential or radial.
		/// </summary>
		public DeviationTypes DeviationType { get; set; }

		protected internal override double[] GetValues() => new double[] { (int)DeviationType };

		protected internal override void SetValues( double[] values ) => DeviationType = (DeviationTypes)(int)values[0];
	}

	/// <summary>
	/// The geometry of a 3D curve profile; its points give the shape.
	/// </summary>
	public class CurveGeometry : Geometry
	{
		protected internal override double[] GetValues() => new double[0];

		protected internal override void SetValues( double[] values )
		{
		}
	}

	/// <summary>
	/// The fitted circle of a fillet.
	/// </summary>
	public sealed class FilletCircle
	{
		public FilletPoint Center { get; set; }
		public double Radius { get; set; }
	}

	/// <summary>
	/// A fillet: its circle and the points where it starts (inlet) and ends (outlet).
	/// </summary>
	public sealed class FilletGeometry : CurveGeometry
	{
		public FilletCircle Circle { get; set; } = new FilletCircle();
		public FilletPoint Inlet { get; set; }
		public FilletPoint Outlet { get; set; }

		protected internal override double[] GetValues() => new[] { Circle?.Radius ?? 0 };

		protected internal override void SetValues( double[] values )
		{
			Circle = new FilletCircle { Center = Circle?.Center, Radius = values[0] };
		}

		protected internal override void WriteExtra( XmlWriter writer )
		{
			WritePoint( writer, "Center", Circle?.Center );
			WritePoint( writer, "Inlet", Inlet );
			WritePoint( writer, "Outlet", Outlet );
		}

		protected internal override void ReadExtra( XElement element )
		{
			Circle = new FilletCircle { Center = ReadPoint<FilletPoint>( element, "Center" ), Radius = Circle?.Radius ?? 0 };
			Inlet = ReadPoint<FilletPoint>( element, "Inlet" );
			Outlet = ReadPoint<FilletPoint>( element, "Outlet" );
		}

		protected override void CloneExtra( Geometry copy )
		{
			var fillet = (FilletGeometry)copy;
			fillet.Circle = new FilletCircle { Center = Circle?.Center?.Clone(), Radius = Circle?.Radius ?? 0 };
			fillet.Inlet = Inlet?.Clone();
			fillet.Outlet = Outlet?.Clone();
		}
	}

	/// <summary>
	/// The special points of one profile of a flush and gap measurement.
	/// </summary>
	public sealed class FlushGapProfile
	{
		public FlushGapPoint Inlet { get; set; }
		public FlushGapPoint Outlet { get; set; }
		public FlushGapPoint Flush { get; set; }
		public FlushGapPoint Gap { get; set; }

		internal FlushGapProfile Clone() => new FlushGapProfile { Inlet = Inlet?.Clone(), Outlet = Outlet?.Clone(), Flush = Flush?.Clone(), Gap = Gap?.Clone() };
	}

	/// <summary>
	/// A flush and gap measurement: the flush and gap values and the special points of the measured and the reference profile.
	/// </summary>
	public sealed class FlushGapGeometry : CurveGeometry
	{
		public double FlushValue { get; set; }
		public double GapValue { get; set; }
		public FlushGapProfile MeasureProfile { get; set; }
		public FlushGapProfile ReferenceProfile { get; set; }

		protected internal override double[] GetValues() => new[] { FlushValue, GapValue };

		protected internal override void SetValues( double[] values )
		{
			FlushValue = values[0];
			GapValue = values[1];
		}

		protected internal override void WriteExtra( XmlWriter writer )
		{
			WriteProfile( writer, "MeasureProfile", MeasureProfile );
			WriteProfile( writer, "ReferenceProfile", ReferenceProfile );
		}

		protected internal override void ReadExtra( XElement element )
		{
			MeasureProfile = ReadProfile( element.Element( "MeasureProfile" ) );
			ReferenceProfile = ReadProfile( element.Element( "ReferenceProfile" ) );
		}

		protected override void CloneExtra( Geometry copy )
		{
			var flushGap = (FlushGapGeometry)copy;
			flushGap.MeasureProfile = MeasureProfile?.Clone();
			flushGap.ReferenceProfile = ReferenceProfile?.Clone();
		}

		private static void WriteProfile( XmlWriter writer, string name, FlushGapProfile profile )
		{
			if( profile == null )
				return;
			writer.WriteStartElement( name );
			WritePoint( writer, "Inlet", profile.Inlet );
			WritePoint( writer, "Outlet", profile.Outlet );
			WritePoint( writer, "Flush", profile.Flush );
			WritePoint( writer, "Gap", profile.Gap );
			writer.WriteEndElement();
		}

		private static FlushGapProfile ReadProfile( XElement element )
		{
			if( element == null )
				return null;
			return new FlushGapProfile
			{
				Inlet = ReadPoint<FlushGapPoint>( element, "Inlet" ),
				Outlet = ReadPoint<FlushGapPoint>( element, "Outlet" ),
				Flush = ReadPoint<FlushGapPoint>( element, "Flush" ),
				Gap = ReadPoint<FlushGapPoint>( element, "Gap" )
			};
		}
	}
}

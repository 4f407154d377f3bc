// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Formplot and Formplot<TPoint, TGeometry>:
// a form plot with its properties, tolerance, nominal and actual geometry and segments of points. ReadFrom and WriteTo
// use the file format described in FormplotFile.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public abstract class Formplot
	{
		protected Formplot( FormplotTypes formplotType )
		{
			FormplotType = formplotType;
			OriginalFormplotType = formplotType;
		}

		public FormplotTypes FormplotType { get; }

		/// <summary>
		/// The type the plot was measured as (for example Flatness data shown as a straightness plot).
		/// </summary>
		public FormplotTypes OriginalFormplotType { get; set; }

		public PropertyCollection Properties { get; } = new PropertyCollection();

		public Tolerance Tolerance { get; set; }

		public ProjectionAxis ProjectionAxis { get; set; }

		/// <summary>
		/// The error scaling the plot suggests for display, if any.
		/// </summary>
		public double? DefaultErrorScaling { get; set; }

		public Geometry Nominal => AbstractNominal;

		public Geometry Actual => AbstractActual;

		protected abstract Geometry AbstractNominal { get; }

		protected abstract Geometry AbstractActual { get; }

		/// <summary>
		/// The segments, untyped.
		/// </summary>
		public IReadOnlyList<Segment> Segments => AbstractSegments;

		protected abstract IReadOnlyList<Segment> AbstractSegments { get; }

		/// <summary>
		/// All points of all segments, untyped.
		/// </summary>
		public IEnumerable<Point> Points => Segments.SelectMany( s => s.Points );

		internal abstract Segment AddNewSegment( string name, SegmentTypes segmentType );

		internal abstract void SetGeometries( Geometry nominal, Geometry actual );

		internal abstract Geometry CreateGeometry();

		/// <summary>
		/// A deep copy of the plot.
		/// </summary>
		public Formplot Clone()
		{
			using( var stream = new MemoryStream() )
			{
				WriteTo( stream );
				stream.Position = 0;
				return ReadFrom( stream );
			}
		}

		/// <summary>
		/// Writes the plot in the form plot file format.
		/// </summary>
		public void WriteTo( Stream stream ) => FormplotFile.Write( this, stream );

		/// <summary>
		/// Reads a plot; null when the stream holds no plot of one of the accepted types (no types given: all accepted).
		/// </summary>
		public static Formplot ReadFrom( Stream stream, params FormplotTypes[] acceptedTypes ) => FormplotFile.Read( stream, acceptedTypes );

		/// <summary>
		/// A new, empty plot of the given type.
		/// </summary>
		public static Formplot Create( FormplotTypes formplotType )
		{
			switch( formplotType )
			{
				case FormplotTypes.Roundness: return new RoundnessPlot();
				case FormplotTypes.Flatness: return new FlatnessPlot();
				case FormplotTypes.CurveProfile: return new CurveProfilePlot();
				case FormplotTypes.Straightness: return new StraightnessPlot();
				case FormplotTypes.Cylindricity: return new CylindricityPlot();
				case FormplotTypes.BorePattern: return new BorePatternPlot();
				case FormplotTypes.CircleInProfile: return new CircleInProfilePlot();
				case FormplotTypes.Fillet: return new FilletPlot();
				case FormplotTypes.FlushGap: return new FlushGapPlot();
				case FormplotTypes.Fourier: return new FourierPlot();
				case FormplotTypes.Pitch: return new PitchPlot();
				case FormplotTypes.Defect: return new DefectPlot();
				case FormplotTypes.None: return new EmptyPlot();
				default: throw new NotSupportedException( "No plot class for the form plot type " + formplotType + "." );
			}
		}
	}

	public abstract class Formplot<TPoint, TGeometry> : Formplot
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		protected Formplot( FormplotTypes formplotType ) : base( formplotType )
		{
			Segments = new SegmentCollection<TPoint, TGeometry>( this );
		}

		public new TGeometry Nominal { get; set; } = new TGeometry();

		public new TGeometry Actual { get; set; } = new TGeometry();

		protected override Geometry AbstractNominal => Nominal;

		protected override Geometry AbstractActual => Actual;

		public new SegmentCollection<TPoint, TGeometry> Segments { get; }

		protected override IReadOnlyList<Segment> AbstractSegments => Segments;

		/// <summary>
		/// All points of all segments.
		/// </summary>
		public new IEnumerable<TPoint> Points => Segments.SelectMany( s => s.Points );

		internal override Segment AddNewSegment( string name, SegmentTypes segmentType )
		{
			var segment = new Segment<TPoint, TGeometry>( name, segmentType );
			Segments.Add( segment );
			return segment;
		}

		internal override void SetGeometries( Geometry nominal, Geometry actual )
		{
			Nominal = (TGeometry)nominal ?? new TGeometry();
			Actual = (TGeometry)actual ?? new TGeometry();
		}

		internal override Geometry CreateGeometry() => new TGeometry();
	}
}

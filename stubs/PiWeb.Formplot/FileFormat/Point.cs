// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Point and Point<TPoint, TGeometry>:
// a measured point of a segment, with state flags and an optional own tolerance. Each point type lists its numeric
// values for the file format.
namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public abstract class Point
	{
		public PointState State { get; set; }

		/// <summary>
		/// The point's own tolerance; null when the plot tolerance applies.
		/// </summary>
		public Tolerance Tolerance { get; set; }

		/// <summary>
		/// The segment that holds the point, or null.
		/// </summary>
		public Segment Segment => AbstractSegment;

		protected abstract Segment AbstractSegment { get; }

		/// <summary>
		/// The number of the point in its segment, counted from 1; 0 when it belongs to no segment.
		/// </summary>
		public int Index
		{
			get
			{
				var segment = Segment;
				if( segment == null )
					return 0;
				for( var i = 0; i < segment.Points.Count; i++ )
					if( ReferenceEquals( segment.Points[i], this ) )
						return i + 1;
				return 0;
			}
		}

		/// <summary>
		/// The point's numeric values in file order.
		/// </summary>
		protected internal abstract double[] GetValues();

		protected internal abstract void SetValues( double[] values );

		/// <summary>
		/// Point types with more than numbers (for example properties) write and read it here.
		/// </summary>
		protected internal virtual void WriteExtra( System.Xml.XmlWriter writer )
		{
		}

		protected internal virtual void ReadExtra( System.Xml.Linq.XElement element )
		{
		}
	}

	public abstract class Point<TPoint, TGeometry> : Point
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		public new Segment<TPoint, TGeometry> Segment { get; internal set; }

		protected override Segment AbstractSegment => Segment;

		/// <summary>
		/// A copy of the point that belongs to no segment.
		/// </summary>
		public TPoint Clone()
		{
			var copy = new TPoint { State = State, Tolerance = Tolerance?.Clone() };
			copy.SetValues( GetValues() );
			CopyExtraTo( copy );
			return copy;
		}

		/// <summary>
		/// Copies what is not in the numeric values (used by point types with more data).
		/// </summary>
		protected virtual void CopyExtraTo( TPoint copy )
		{
		}
	}
}

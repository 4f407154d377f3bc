// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Segment and Segment<TPoint, TGeometry>:
// a named, typed run of points of a plot.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public abstract class Segment
	{
		protected Segment( string name, SegmentTypes segmentType )
		{
			Name = name ?? "";
			SegmentType = segmentType;
		}

		public string Name { get; set; }

		public SegmentTypes SegmentType { get; set; }

		public Formplot Formplot => AbstractFormplot;

		protected abstract Formplot AbstractFormplot { get; }

		/// <summary>
		/// The points of the segment, untyped.
		/// </summary>
		public IReadOnlyList<Point> Points => AbstractPoints;

		protected abstract IReadOnlyList<Point> AbstractPoints { get; }

		internal abstract Point AddNewPoint();
	}

	public class Segment<TPoint, TGeometry> : Segment
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		public Segment() : this( "", SegmentTypes.None )
		{
		}

		public Segment( string name, SegmentTypes segmentType ) : base( name, segmentType )
		{
			Points = new PointCollection<TPoint, TGeometry>( this );
		}

		public Segment( string name, SegmentTypes segmentType, IEnumerable<TPoint> points ) : this( name, segmentType )
		{
			foreach( var point in points )
				Points.Add( point );
		}

		public new Formplot<TPoint, TGeometry> Formplot { get; internal set; }

		protected override Formplot AbstractFormplot => Formplot;

		public new PointCollection<TPoint, TGeometry> Points { get; }

		protected override IReadOnlyList<Point> AbstractPoints => Points;

		internal override Point AddNewPoint()
		{
			var point = new TPoint();
			Points.Add( point );
			return point;
		}
	}

	/// <summary>
	/// The points of a segment; adding a point makes the segment its owner.
	/// </summary>
	public sealed class PointCollection<TPoint, TGeometry> : Collection<TPoint>
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		private readonly Segment<TPoint, TGeometry> _Owner;

		internal PointCollection( Segment<TPoint, TGeometry> owner )
		{
			_Owner = owner;
		}

		protected override void InsertItem( int index, TPoint item )
		{
			item.Segment = _Owner;
			base.InsertItem( index, item );
		}

		protected override void SetItem( int index, TPoint item )
		{
			this[index].Segment = null;
			item.Segment = _Owner;
			base.SetItem( index, item );
		}

		protected override void RemoveItem( int index )
		{
			this[index].Segment = null;
			base.RemoveItem( index );
		}

		protected override void ClearItems()
		{
			foreach( var point in this )
				point.Segment = null;
			base.ClearItems();
		}
	}

	/// <summary>
	/// The segments of a plot; adding a segment makes the plot its owner.
	/// </summary>
	public sealed class SegmentCollection<TPoint, TGeometry> : Collection<Segment<TPoint, TGeometry>>
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		private readonly Formplot<TPoint, TGeometry> _Owner;

		internal SegmentCollection( Formplot<TPoint, TGeometry> owner )
		{
			_Owner = owner;
		}

		protected override void InsertItem( int index, Segment<TPoint, TGeometry> item )
		{
			item.Formplot = _Owner;
			base.InsertItem( index, item );
		}

		protected override void SetItem( int index, Segment<TPoint, TGeometry> item )
		{
			this[index].Formplot = null;
			item.Formplot = _Owner;
			base.SetItem( index, item );
		}

		protected override void RemoveItem( int index )
		{
			this[index].Formplot = null;
			base.RemoveItem( index );
		}

		protected override void ClearItems()
		{
			foreach( var segment in this )
				segment.Formplot = null;
			base.ClearItems();
		}
	}
}

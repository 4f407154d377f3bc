// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Geometry: the nominal or actual shape a
// plot refers to, placed by a coordinate system. Each geometry type lists its numeric values for the file format.
using System.Xml;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public abstract class Geometry
	{
		public CoordinateSystem CoordinateSystem { get; set; } = new CoordinateSystem();

		/// <summary>
		/// The geometry's own numeric values in file order (without the coordinate system).
		/// </summary>
		protected internal abstract double[] GetValues();

		protected internal abstract void SetValues( double[] values );

		/// <summary>
		/// Geometries with nested data (points) write and read it here.
		/// </summary>
		protected internal virtual void WriteExtra( XmlWriter writer )
		{
		}

		protected internal virtual void ReadExtra( XElement element )
		{
		}

		public Geometry Clone()
		{
			var copy = (Geometry)MemberwiseClone();
			copy.CoordinateSystem = CoordinateSystem?.Clone();
			copy.SetValues( GetValues() );
			CloneExtra( copy );
			return copy;
		}

		protected virtual void CloneExtra( Geometry copy )
		{
		}

		protected static void WritePoint( XmlWriter writer, string name, Point point )
		{
			if( point == null )
				return;
			writer.WriteStartElement( name );
			writer.WriteAttributeString( "Values", FormplotFile.FormatValues( point.GetValues() ) );
			writer.WriteEndElement();
		}

		protected static TPoint ReadPoint<TPoint>( XElement parent, string name ) where TPoint : Point, new()
		{
			var element = parent?.Element( name );
			if( element == null )
				return null;
			var point = new TPoint();
			point.SetValues( FormplotFile.ParseValues( (string)element.Attribute( "Values" ) ) );
			return point;
		}
	}
}

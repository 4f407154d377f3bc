// Stand-in file format for the outside form plot library (Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat).
//
// A form plot file (.pltx, also properties.prpx) is a zip archive with two XML entries, both invariant culture:
//   header.xml  <Formplot Version="1" Type="Roundness" OriginalType="Roundness" ProjectionAxis="None" [DefaultErrorScaling="2"]>
//                 <Properties><Property Name="..." Value="..." [Description="..."]/>...</Properties>
//                 [<Tolerance [Lower=""] [Upper=""] [WarningLevel=""] [CircularRadius=""] [RectangleWidth=""] [RectangleHeight=""] [Spatial="x y z"]/>]
//                 <Nominal CoordinateSystem="ox oy oz a1x a1y a1z a2x a2y a2z a3x a3y a3z" Values="...">[nested points]</Nominal>
//                 <Actual ...same.../>
//                 <Segments><Segment Name="..." Type="Circle" Count="360"/>...</Segments>
//               </Formplot>
//   points.xml  <Points><Segment Index="0"><P [State="2"] Values="v1 v2 ..."> [<Tolerance .../>] [<Properties>...</Properties>] </P>...</Segment>...</Points>
// "Values" lists the numbers of a point or geometry in the order its class defines (GetValues), separated by spaces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	internal static class FormplotFile
	{
		private const string HeaderEntry = "header.xml";
		private const string PointsEntry = "points.xml";
		private const string FileVersion = "1";

		public static void Write( Formplot plot, Stream stream )
		{
			if( plot == null )
				throw new ArgumentNullException( nameof( plot ) );

			using( var archive = new ZipArchive( stream, ZipArchiveMode.Create, true, Encoding.UTF8 ) )
			{
				using( var writer = CreateWriter( archive.CreateEntry( HeaderEntry ).Open() ) )
					WriteHeader( writer, plot );
				using( var writer = CreateWriter( archive.CreateEntry( PointsEntry ).Open() ) )
					WritePoints( writer, plot );
			}
		}

		public static Formplot Read( Stream stream, FormplotTypes[] acceptedTypes )
		{
			if( stream == null )
				throw new ArgumentNullException( nameof( stream ) );

			using( var archive = new ZipArchive( stream, ZipArchiveMode.Read, true, Encoding.UTF8 ) )
			{
				var headerEntry = archive.GetEntry( HeaderEntry ) ?? throw new InvalidDataException( "The stream holds no form plot header." );
				XElement header;
				using( var s = headerEntry.Open() )
					header = XDocument.Load( s ).Root;

				if( header == null || header.Name != "Formplot" )
					throw new InvalidDataException( "The form plot header is not valid." );

				var type = ParseEnum<FormplotTypes>( (string)header.Attribute( "Type" ) );
				if( acceptedTypes != null && acceptedTypes.Length > 0 && !acceptedTypes.Contains( type ) )
					return null;

				var plot = Formplot.Create( type );
				ReadHeader( header, plot );

				var pointsEntry = archive.GetEntry( PointsEntry );
				if( pointsEntry != null )
				{
					using( var s = pointsEntry.Open() )
						ReadPoints( XDocument.Load( s ).Root, plot );
				}

				return plot;
			}
		}

		private static XmlWriter CreateWriter( Stream stream )
		{
			return XmlWriter.Create( stream, new XmlWriterSettings { Encoding = new UTF8Encoding( false ), Indent = true, CloseOutput = true } );
		}

		private static void WriteHeader( XmlWriter writer, Formplot plot )
		{
			writer.WriteStartDocument();
			writer.WriteStartElement( "Formplot" );
			writer.WriteAttributeString( "Version", FileVersion );
			writer.WriteAttributeString( "Type", plot.FormplotType.ToString() );
			writer.WriteAttributeString( "OriginalType", plot.OriginalFormplotType.ToString() );
			writer.WriteAttributeString( "ProjectionAxis", plot.ProjectionAxis.ToString() );
			if( plot.DefaultErrorScaling.HasValue )
				writer.WriteAttributeString( "DefaultErrorScaling", Format( plot.DefaultErrorScaling.Value ) );

			WriteProperties( writer, plot.Properties );
			WriteTolerance( writer, plot.Tolerance );
			WriteGeometry( writer, "Nominal", plot.Nominal );
			WriteGeometry( writer, "Actual", plot.Actual );

			writer.WriteStartElement( "Segments" );
			foreach( var segment in plot.Segments )
			{
				writer.WriteStartElement( "Segment" );
				writer.WriteAttributeString( "Name", segment.Name ?? "" );
				writer.WriteAttributeString( "Type", segment.SegmentType.ToString() );
				writer.WriteAttributeString( "Count", segment.Points.Count.ToString( CultureInfo.InvariantCulture ) );
				writer.WriteEndElement();
			}

			writer.WriteEndElement();

			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private static void ReadHeader( XElement header, Formplot plot )
		{
			plot.OriginalFormplotType = ParseEnum( (string)header.Attribute( "OriginalType" ), plot.FormplotType );
			plot.ProjectionAxis = ParseEnum( (string)header.Attribute( "ProjectionAxis" ), ProjectionAxis.None );
			plot.DefaultErrorScaling = ParseNullable( (string)header.Attribute( "DefaultErrorScaling" ) );
			plot.Properties.Set( ReadProperties( header ) );
			plot.Tolerance = ReadTolerance( header.Element( "Tolerance" ) );
			plot.SetGeometries( ReadGeometry( header.Element( "Nominal" ), plot ), ReadGeometry( header.Element( "Actual" ), plot ) );

			foreach( var segment in header.Element( "Segments" )?.Elements( "Segment" ) ?? Enumerable.Empty<XElement>() )
				plot.AddNewSegment( (string)segment.Attribute( "Name" ) ?? "", ParseEnum( (string)segment.Attribute( "Type" ), SegmentTypes.None ) );
		}

		private static void WritePoints( XmlWriter writer, Formplot plot )
		{
			writer.WriteStartDocument();
			writer.WriteStartElement( "Points" );
			for( var i = 0; i < plot.Segments.Count; i++ )
			{
				writer.WriteStartElement( "Segment" );
				writer.WriteAttributeString( "Index", i.ToString( CultureInfo.InvariantCulture ) );
				foreach( var point in plot.Segments[i].Points )
				{
					writer.WriteStartElement( "P" );
					if( point.State != PointState.None )
						writer.WriteAttributeString( "State", ( (int)point.State ).ToString( CultureInfo.InvariantCulture ) );
					writer.WriteAttributeString( "Values", FormatValues( point.GetValues() ) );
					WriteTolerance( writer, point.Tolerance );
					point.WriteExtra( writer );
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private static void ReadPoints( XElement root, Formplot plot )
		{
			foreach( var segmentElement in root?.Elements( "Segment" ) ?? Enumerable.Empty<XElement>() )
			{
				var index = (int?)segmentElement.Attribute( "Index" ) ?? -1;
				if( index < 0 || index >= plot.Segments.Count )
					throw new InvalidDataException( "The form plot points refer to a segment that the header does not list." );

				var segment = plot.Segments[index];
				foreach( var pointElement in segmentElement.Elements( "P" ) )
				{
					var point = segment.AddNewPoint();
					point.State = (PointState)( (int?)pointElement.Attribute( "State" ) ?? 0 );
					point.SetValues( ParseValues( (string)pointElement.Attribute( "Values" ) ) );
					point.Tolerance = ReadTolerance( pointElement.Element( "Tolerance" ) );
					point.ReadExtra( pointElement );
				}
			}
		}

		private static void WriteGeometry( XmlWriter writer, string name, Geometry geometry )
		{
			if( geometry == null )
				return;
			writer.WriteStartElement( name );
			writer.WriteAttributeString( "CoordinateSystem", FormatValues( ( geometry.CoordinateSystem ?? new CoordinateSystem() ).GetValues() ) );
			writer.WriteAttributeString( "Values", FormatValues( geometry.GetValues() ) );
			geometry.WriteExtra( writer );
			writer.WriteEndElement();
		}

		private static Geometry ReadGeometry( XElement element, Formplot plot )
		{
			if( element == null )
				return null;
			var geometry = plot.CreateGeometry();
			var coordinateSystem = ParseValues( (string)element.Attribute( "CoordinateSystem" ) );
			if( coordinateSystem.Length == 12 )
				geometry.CoordinateSystem = CoordinateSystem.FromValues( coordinateSystem );
			var values = ParseValues( (string)element.Attribute( "Values" ) );
			if( values.Length > 0 )
				geometry.SetValues( values );
			geometry.ReadExtra( element );
			return geometry;
		}

		private static void WriteTolerance( XmlWriter writer, Tolerance tolerance )
		{
			if( tolerance == null )
				return;
			writer.WriteStartElement( "Tolerance" );
			WriteOptional( writer, "Lower", tolerance.Lower );
			WriteOptional( writer, "Upper", tolerance.Upper );
			WriteOptional( writer, "WarningLevel", tolerance.WarningLevel );
			WriteOptional( writer, "CircularRadius", tolerance.CircularToleranceRadius );
			WriteOptional( writer, "RectangleWidth", tolerance.RectangleToleranceWidth );
			WriteOptional( writer, "RectangleHeight", tolerance.RectangleToleranceHeight );
			if( tolerance.SpatialTolerance != null )
				writer.WriteAttributeString( "Spatial", FormatValues( new[] { tolerance.SpatialTolerance.X, tolerance.SpatialTolerance.Y, tolerance.SpatialTolerance.Z } ) );
			writer.WriteEndElement();
		}

		private static Tolerance ReadTolerance( XElement element )
		{
			if( element == null )
				return null;
			var spatial = ParseValues( (string)element.Attribute( "Spatial" ) );
			return new Tolerance( ParseNullable( (string)element.Attribute( "Lower" ) ), ParseNullable( (string)element.Attribute( "Upper" ) ) )
			{
				WarningLevel = ParseNullable( (string)element.Attribute( "WarningLevel" ) ),
				CircularToleranceRadius = ParseNullable( (string)element.Attribute( "CircularRadius" ) ),
				RectangleToleranceWidth = ParseNullable( (string)element.Attribute( "RectangleWidth" ) ),
				RectangleToleranceHeight = ParseNullable( (string)element.Attribute( "RectangleHeight" ) ),
				SpatialTolerance = spatial.Length == 3 ? new Vector( spatial[0], spatial[1], spatial[2] ) : null
			};
		}

		internal static void WriteProperties( XmlWriter writer, PropertyCollection properties )
		{
			if( properties == null || properties.Count == 0 )
				return;
			writer.WriteStartElement( "Properties" );
			foreach( var property in properties )
			{
				writer.WriteStartElement( "Property" );
				writer.WriteAttributeString( "Name", property.Name );
				writer.WriteAttributeString( "Value", property.GetStringValue() );
				if( property.Description != null )
					writer.WriteAttributeString( "Description", property.Description );
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		internal static IEnumerable<Property> ReadProperties( XElement parent )
		{
			return ( parent?.Element( "Properties" )?.Elements( "Property" ) ?? Enumerable.Empty<XElement>() )
				.Select( e => Property.Create( (string)e.Attribute( "Name" ) ?? "", (string)e.Attribute( "Value" ) ?? "", (string)e.Attribute( "Description" ) ) )
				.ToArray();
		}

		internal static string FormatValues( IEnumerable<double> values ) => string.Join( " ", values.Select( Format ) );

		internal static double[] ParseValues( string text )
		{
			if( string.IsNullOrWhiteSpace( text ) )
				return new double[0];
			return text.Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries ).Select( v => double.Parse( v, NumberStyles.Float, CultureInfo.InvariantCulture ) ).ToArray();
		}

		private static string Format( double value ) => value.ToString( "R", CultureInfo.InvariantCulture );

		private static void WriteOptional( XmlWriter writer, string name, double? value )
		{
			if( value.HasValue )
				writer.WriteAttributeString( name, Format( value.Value ) );
		}

		private static double? ParseNullable( string text ) => string.IsNullOrEmpty( text ) ? (double?)null : double.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture );

		private static T ParseEnum<T>( string text ) where T : struct
		{
			if( !Enum.TryParse( text, out T value ) )
				throw new InvalidDataException( "Unknown value '" + text + "' in the form plot file." );
			return value;
		}

		private static T ParseEnum<T>( string text, T fallback ) where T : struct => Enum.TryParse( text, out T value ) ? value : fallback;
	}
}

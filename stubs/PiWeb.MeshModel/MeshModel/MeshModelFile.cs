// Stand-in file format of the outside mesh model library (Zenlelio.WELVIREL.PiWeb.MeshModel).
//
// A mesh model file (.meshModel) is a zip archive:
//   Metadata.xml            <MeshModelMetadata Guid Name SourceFile FileVersion PartCount TriangulationHash> <MeshValueEntry .../>* </MeshModelMetadata>
//   PreviewImage.png        the thumbnail, if any
//   Part{i}/Metadata.xml    the part's metadata (same element)
//   Part{i}/Meshes.bin      per mesh: index, layer names, colour flag and ARGB, positions (count, x y z floats), normals (same), triangle indices
//   Part{i}/Edges.bin       per edge: layer names, colour flag and ARGB, points (count, x y z floats)
//   Part{i}/Values{k}.bin   value list k: per mesh the vertex values (float)
// Binary entries are little endian (BinaryWriter), strings length prefixed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	internal static class MeshModelFile
	{
		private const string MetadataEntry = "Metadata.xml";
		private const string ThumbnailEntry = "PreviewImage.png";

		public static void Write( MeshModel model, Stream stream )
		{
			using( var archive = new ZipArchive( stream, ZipArchiveMode.Create, true, Encoding.UTF8 ) )
			{
				WriteXml( archive, MetadataEntry, model.Metadata.ToXml() );
				if( model.Thumbnail != null )
					using( var s = archive.CreateEntry( ThumbnailEntry ).Open() )
						s.Write( model.Thumbnail, 0, model.Thumbnail.Length );

				for( var i = 0; i < model.Parts.Count; i++ )
				{
					var part = model.Parts[i];
					var prefix = "Part" + i.ToString( CultureInfo.InvariantCulture ) + "/";
					WriteXml( archive, prefix + MetadataEntry, part.Metadata.ToXml() );
					WriteBinary( archive, prefix + "Meshes.bin", w => WriteMeshes( w, part.Meshes ) );
					WriteBinary( archive, prefix + "Edges.bin", w => WriteEdges( w, part.Edges ) );
					for( var k = 0; k < part.MeshValues.Length; k++ )
						WriteBinary( archive, prefix + "Values" + k.ToString( CultureInfo.InvariantCulture ) + ".bin", w => WriteValues( w, part.MeshValues[k] ) );
				}
			}
		}

		public static MeshModel Read( Stream stream )
		{
			using( var archive = OpenRead( stream ) )
			{
				var metadata = MeshModelMetadata.FromXml( ReadXml( archive, MetadataEntry ) );
				var thumbnail = ReadBytes( archive, ThumbnailEntry );
				var parts = new List<MeshModelPart>();
				for( var i = 0; ; i++ )
				{
					var prefix = "Part" + i.ToString( CultureInfo.InvariantCulture ) + "/";
					var partXml = ReadXml( archive, prefix + MetadataEntry );
					if( partXml == null )
						break;
					var partMetadata = MeshModelMetadata.FromXml( partXml );
					var meshes = ReadBinary( archive, prefix + "Meshes.bin", ReadMeshes ) ?? new Mesh[0];
					var edges = ReadBinary( archive, prefix + "Edges.bin", ReadEdges ) ?? new Edge[0];
					var values = new List<MeshValueList>();
					for( var k = 0; k < partMetadata.MeshValueEntries.Length; k++ )
					{
						var entry = partMetadata.MeshValueEntries[k];
						var meshValues = ReadBinary( archive, prefix + "Values" + k.ToString( CultureInfo.InvariantCulture ) + ".bin", ReadValues ) ?? new MeshValue[0];
						values.Add( new MeshValueList( meshValues, entry ) );
					}

					parts.Add( new MeshModelPart( partMetadata, meshes, edges, values, i == 0 ? thumbnail : null ) );
				}

				return new MeshModel( metadata, thumbnail, parts );
			}
		}

		public static MeshModelMetadata ReadMetadata( Stream stream )
		{
			using( var archive = OpenRead( stream ) )
				return MeshModelMetadata.FromXml( ReadXml( archive, MetadataEntry ) );
		}

		public static byte[] ReadThumbnail( Stream stream )
		{
			using( var archive = OpenRead( stream ) )
				return ReadBytes( archive, ThumbnailEntry );
		}

		public static Guid? ComputeComparisonHash( Stream stream )
		{
			try
			{
				using( var archive = OpenRead( stream ) )
				using( var md5 = MD5.Create() )
				{
					foreach( var entry in archive.Entries.Where( e => e.FullName.EndsWith( ".bin", StringComparison.Ordinal ) ).OrderBy( e => e.FullName, StringComparer.Ordinal ) )
					{
						var name = Encoding.UTF8.GetBytes( entry.FullName );
						md5.TransformBlock( name, 0, name.Length, null, 0 );
						using( var s = entry.Open() )
						{
							var buffer = new byte[81920];
							int read;
							while( ( read = s.Read( buffer, 0, buffer.Length ) ) > 0 )
								md5.TransformBlock( buffer, 0, read, null, 0 );
						}
					}

					md5.TransformFinalBlock( new byte[0], 0, 0 );
					return new Guid( md5.Hash );
				}
			}
			catch( InvalidDataException )
			{
				return null;
			}
		}

		public static Guid ComputeTriangulationHash( IEnumerable<Mesh> meshes )
		{
			using( var buffer = new MemoryStream() )
			using( var writer = new BinaryWriter( buffer ) )
			{
				foreach( var mesh in meshes )
				{
					writer.Write( mesh.PositionData.Length );
					foreach( var v in mesh.PositionData )
						writer.Write( v );

					foreach( var index in mesh.TriangleIndices )
						writer.Write( index );
				}

				writer.Flush();
				if( buffer.Length == 0 )
					return Guid.Empty;
				using( var md5 = MD5.Create() )
					return new Guid( md5.ComputeHash( buffer.ToArray() ) );
			}
		}

		internal static XElement ToXml( MeshValueEntry entry )
		{
			var element = new XElement( "MeshValueEntry",
				new XAttribute( "DataType", entry.DataType ),
				new XAttribute( "Filename", entry.Filename ) );
			if( entry.Unit != null )
				element.Add( new XAttribute( "Unit", entry.Unit ) );
			if( entry.ColorScale != null )
				element.Add( new XElement( "ColorScale",
					new XAttribute( "Name", entry.ColorScale.Name ),
					new XAttribute( "InvalidColor", FormatColor( entry.ColorScale.InvalidColor ) ),
					new XAttribute( "Interpolation", entry.ColorScale.Interpolation ),
					entry.ColorScale.Entries.Select( e => new XElement( "Entry",
						new XAttribute( "Value", e.Value.ToString( "R", CultureInfo.InvariantCulture ) ),
						new XAttribute( "LeftColor", FormatColor( e.LeftColor ) ),
						new XAttribute( "RightColor", FormatColor( e.RightColor ) ) ) ) ) );
			return element;
		}

		internal static MeshValueEntry EntryFromXml( XElement element )
		{
			ColorScale colorScale = null;
			var scale = element.Element( "ColorScale" );
			if( scale != null )
			{
				colorScale = new ColorScale(
					(string)scale.Attribute( "Name" ),
					ParseColor( (string)scale.Attribute( "InvalidColor" ) ),
					scale.Elements( "Entry" ).Select( e => new ColorScaleEntry( float.Parse( (string)e.Attribute( "Value" ), NumberStyles.Float, CultureInfo.InvariantCulture ), ParseColor( (string)e.Attribute( "LeftColor" ) ), ParseColor( (string)e.Attribute( "RightColor" ) ) ) ),
					Enum.TryParse( (string)scale.Attribute( "Interpolation" ), out ColorScaleInterpolation interpolation ) ? interpolation : ColorScaleInterpolation.Linear );
			}

			return new MeshValueEntry( (string)element.Attribute( "DataType" ), (string)element.Attribute( "Filename" ), colorScale, (string)element.Attribute( "Unit" ) );
		}

		private static string FormatColor( MeshColor color ) => ( (uint)( color.A << 24 | color.R << 16 | color.G << 8 | color.B ) ).ToString( "X8", CultureInfo.InvariantCulture );

		private static MeshColor ParseColor( string text )
		{
			var argb = uint.Parse( text, NumberStyles.HexNumber, CultureInfo.InvariantCulture );
			return new MeshColor( (byte)( argb >> 16 ), (byte)( argb >> 8 ), (byte)argb, (byte)( argb >> 24 ) );
		}

		private static ZipArchive OpenRead( Stream stream )
		{
			if( stream == null )
				throw new ArgumentNullException( nameof( stream ) );
			return new ZipArchive( stream, ZipArchiveMode.Read, true, Encoding.UTF8 );
		}

		private static void WriteXml( ZipArchive archive, string name, XElement element )
		{
			using( var s = archive.CreateEntry( name ).Open() )
				new XDocument( element ).Save( s );
		}

		private static XElement ReadXml( ZipArchive archive, string name )
		{
			var entry = archive.GetEntry( name );
			if( entry == null )
				return null;
			using( var s = entry.Open() )
				return XDocument.Load( s ).Root;
		}

		private static byte[] ReadBytes( ZipArchive archive, string name )
		{
			var entry = archive.GetEntry( name );
			if( entry == null )
				return null;
			using( var s = entry.Open() )
			using( var copy = new MemoryStream() )
			{
				s.CopyTo( copy );
				return copy.ToArray();
			}
		}

		private static void WriteBinary( ZipArchive archive, string name, Action<BinaryWriter> write )
		{
			using( var s = archive.CreateEntry( name ).Open() )
			using( var writer = new BinaryWriter( s, Encoding.UTF8 ) )
				write( writer );
		}

		private static T ReadBinary<T>( ZipArchive archive, string name, Func<BinaryReader, T> read ) where T : class
		{
			var bytes = ReadBytes( archive, name );
			if( bytes == null )
				return null;
			using( var reader = new BinaryReader( new MemoryStream( bytes ), Encoding.UTF8 ) )
				return read( reader );
		}

		private static void WriteLayerAndColor( BinaryWriter w, string[] layer, uint? argb )
		{
			w.Write( layer.Length );
			foreach( var l in layer )
				w.Write( l ?? "" );
			w.Write( argb.HasValue );
			if( argb.HasValue )
				w.Write( argb.Value );
		}

		private static void ReadLayerAndColor( BinaryReader r, out string[] layer, out uint? argb )
		{
			layer = new string[r.ReadInt32()];
			for( var i = 0; i < layer.Length; i++ )
				layer[i] = r.ReadString();
			argb = r.ReadBoolean() ? r.ReadUInt32() : (uint?)null;
		}

		private static void WriteFloats( BinaryWriter w, float[] values )
		{
			w.Write( values.Length );
			foreach( var v in values )
				w.Write( v );
		}

		private static float[] ReadFloats( BinaryReader r )
		{
			var values = new float[r.ReadInt32()];
			for( var i = 0; i < values.Length; i++ )
				values[i] = r.ReadSingle();
			return values;
		}

		private static void WriteMeshes( BinaryWriter w, Mesh[] meshes )
		{
			w.Write( meshes.Length );
			foreach( var mesh in meshes )
			{
				w.Write( mesh.Index );
				WriteLayerAndColor( w, mesh.Layer, mesh.Argb );
				WriteFloats( w, mesh.PositionData );
				WriteFloats( w, mesh.NormalData );
				w.Write( mesh.TriangleIndices.Length );
				foreach( var i in mesh.TriangleIndices )
					w.Write( i );
			}
		}

		private static Mesh[] ReadMeshes( BinaryReader r )
		{
			var meshes = new Mesh[r.ReadInt32()];
			for( var m = 0; m < meshes.Length; m++ )
			{
				var index = r.ReadInt32();
				ReadLayerAndColor( r, out var layer, out var argb );
				var positions = ReadFloats( r );
				var normals = ReadFloats( r );
				var indices = new int[r.ReadInt32()];
				for( var i = 0; i < indices.Length; i++ )
					indices[i] = r.ReadInt32();
				meshes[m] = new Mesh( index, positions, normals, indices, layer, argb );
			}

			return meshes;
		}

		private static void WriteEdges( BinaryWriter w, Edge[] edges )
		{
			w.Write( edges.Length );
			foreach( var edge in edges )
			{
				WriteLayerAndColor( w, edge.Layer, edge.Argb );
				WriteFloats( w, edge.PointData );
			}
		}

		private static Edge[] ReadEdges( BinaryReader r )
		{
			var edges = new Edge[r.ReadInt32()];
			for( var e = 0; e < edges.Length; e++ )
			{
				ReadLayerAndColor( r, out var layer, out var argb );
				edges[e] = new Edge( ReadFloats( r ), layer, argb );
			}

			return edges;
		}

		private static void WriteValues( BinaryWriter w, MeshValueList list )
		{
			w.Write( list.MeshValues.Length );
			foreach( var meshValue in list.MeshValues )
				WriteFloats( w, meshValue.Values );
		}

		private static MeshValue[] ReadValues( BinaryReader r )
		{
			var result = new MeshValue[r.ReadInt32()];
			for( var m = 0; m < result.Length; m++ )
				result[m] = new MeshValue( ReadFloats( r ) );
			return result;
		}
	}
}

// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModelMetadata: name, identity, file version,
// part count, triangulation hash and the value lists a mesh model holds. Stored as XML (see MeshModelFile.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	public sealed class MeshModelMetadata
	{
		public MeshModelMetadata() : this( null, "", "" )
		{
		}

		public MeshModelMetadata( Guid? guid, string name, string sourceFile )
		{
			Guid = guid ?? Guid.NewGuid();
			Name = name ?? "";
			SourceFile = sourceFile ?? "";
			FileVersion = MeshModel.MeshModelFileVersion;
			MeshValueEntries = new MeshValueEntry[0];
		}

		public Guid Guid { get; set; }
		public string Name { get; set; }
		public string SourceFile { get; set; }
		public Version FileVersion { get; set; }
		public int PartCount { get; set; } = 1;

		/// <summary>
		/// A hash of the triangulation; models with equal hashes have the same meshes. Guid.Empty when unknown.
		/// </summary>
		public Guid TriangulationHash { get; set; }

		public MeshValueEntry[] MeshValueEntries { get; set; }

		public MeshModelMetadata Clone() => new MeshModelMetadata( Guid, Name, SourceFile )
		{
			FileVersion = FileVersion,
			PartCount = PartCount,
			TriangulationHash = TriangulationHash,
			MeshValueEntries = MeshValueEntries.ToArray()
		};

		/// <summary>
		/// Metadata for a model made of the given ones: a new identity, the given name (or the first name) and all parts.
		/// </summary>
		public static MeshModelMetadata CreateCombined( string name, params MeshModelMetadata[] metadata )
		{
			metadata = metadata ?? new MeshModelMetadata[0];
			return new MeshModelMetadata( null, string.IsNullOrEmpty( name ) ? metadata.Select( m => m.Name ).FirstOrDefault( n => !string.IsNullOrEmpty( n ) ) ?? "" : name, "" )
			{
				PartCount = Math.Max( 1, metadata.Sum( m => m.PartCount ) ),
				MeshValueEntries = metadata.SelectMany( m => m.MeshValueEntries ).ToArray()
			};
		}

		/// <summary>
		/// Reads the metadata of a serialized mesh model without reading its meshes.
		/// </summary>
		public static MeshModelMetadata ExtractFrom( Stream stream ) => MeshModelFile.ReadMetadata( stream );

		/// <summary>
		/// As ExtractFrom; a name that is not empty replaces the stored name.
		/// </summary>
		public static MeshModelMetadata ExtractFrom( Stream stream, string name )
		{
			var metadata = MeshModelFile.ReadMetadata( stream );
			if( !string.IsNullOrEmpty( name ) )
				metadata.Name = name;
			return metadata;
		}

		/// <summary>
		/// A hash of the serialized model's meshes and values (not of name or thumbnail); null when it cannot be read.
		/// </summary>
		public static Guid? ExtractComparisonHash( Stream stream ) => MeshModelFile.ComputeComparisonHash( stream );

		/// <summary>
		/// Reads metadata written by WriteTo.
		/// </summary>
		public static MeshModelMetadata ReadFrom( Stream stream ) => FromXml( XDocument.Load( stream ).Root );

		public void WriteTo( Stream stream, bool leaveOpen )
		{
			var document = new XDocument( ToXml() );
			if( leaveOpen )
			{
				var buffer = new MemoryStream();
				document.Save( buffer );
				buffer.Position = 0;
				buffer.CopyTo( stream );
			}
			else
			{
				using( stream )
					document.Save( stream );
			}
		}

		internal XElement ToXml()
		{
			return new XElement( "MeshModelMetadata",
				new XAttribute( "Guid", Guid ),
				new XAttribute( "Name", Name ?? "" ),
				new XAttribute( "SourceFile", SourceFile ?? "" ),
				new XAttribute( "FileVersion", ( FileVersion ?? MeshModel.MeshModelFileVersion ).ToString() ),
				new XAttribute( "PartCount", PartCount ),
				new XAttribute( "TriangulationHash", TriangulationHash ),
				MeshValueEntries.Select( MeshModelFile.ToXml ) );
		}

		internal static MeshModelMetadata FromXml( XElement element )
		{
			if( element == null || element.Name != "MeshModelMetadata" )
				throw new InvalidDataException( "The data holds no mesh model metadata." );

			return new MeshModelMetadata( (Guid?)element.Attribute( "Guid" ), (string)element.Attribute( "Name" ), (string)element.Attribute( "SourceFile" ) )
			{
				FileVersion = Version.TryParse( (string)element.Attribute( "FileVersion" ), out var version ) ? version : null,
				PartCount = (int?)element.Attribute( "PartCount" ) ?? 1,
				TriangulationHash = (Guid?)element.Attribute( "TriangulationHash" ) ?? Guid.Empty,
				MeshValueEntries = element.Elements( "MeshValueEntry" ).Select( MeshModelFile.EntryFromXml ).ToArray()
			};
		}
	}
}

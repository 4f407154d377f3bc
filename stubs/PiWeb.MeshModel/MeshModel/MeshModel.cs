// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModel: a CAD mesh model made of parts, with
// metadata and a preview image; Serialize/Deserialize use the file format in MeshModelFile.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	public sealed class MeshModel
	{
		/// <summary>
		/// The version of the file format written by Serialize.
		/// </summary>
		public static readonly Version MeshModelFileVersion = new Version( 1, 0 );

		/// <summary>
		/// A model of one part made of the given meshes.
		/// </summary>
		public MeshModel( MeshModelMetadata metadata, IEnumerable<Mesh> meshes ) : this( metadata, null, new[] { new MeshModelPart( metadata?.Clone() ?? new MeshModelMetadata(), meshes ) } )
		{
		}

		public MeshModel( MeshModelMetadata metadata, IEnumerable<MeshModelPart> parts ) : this( metadata, null, parts )
		{
		}

		public MeshModel( MeshModelMetadata metadata, byte[] thumbnail, IEnumerable<MeshModelPart> parts )
		{
			Parts = ( parts ?? Enumerable.Empty<MeshModelPart>() ).ToArray();

			// The given metadata is kept when it fits; otherwise a copy is adjusted, so shared metadata never changes.
			metadata = metadata ?? new MeshModelMetadata();
			var entries = Parts.SelectMany( p => p.MeshValues.Select( v => v.Entry ) ).ToArray();
			var hash = Parts.Count == 1 ? Parts[0].Metadata.TriangulationHash : metadata.TriangulationHash;
			if( metadata.PartCount != Math.Max( 1, Parts.Count ) || !metadata.MeshValueEntries.SequenceEqual( entries ) || metadata.TriangulationHash != hash )
			{
				metadata = metadata.Clone();
				metadata.PartCount = Math.Max( 1, Parts.Count );
				metadata.MeshValueEntries = entries;
				metadata.TriangulationHash = hash;
			}

			Metadata = metadata;
			Thumbnail = thumbnail ?? Parts.Select( p => p.Thumbnail ).FirstOrDefault( t => t != null );
		}

		public MeshModelMetadata Metadata { get; }

		public IReadOnlyList<MeshModelPart> Parts { get; }

		public byte[] Thumbnail { get; set; }

		public static MeshModel FromMeshModelPart( MeshModelPart part )
		{
			if( part == null )
				throw new ArgumentNullException( nameof( part ) );
			return new MeshModel( part.Metadata.Clone(), part.Thumbnail, new[] { part } );
		}

		/// <summary>
		/// A model holding all parts of the given models.
		/// </summary>
		public static MeshModel CreateCombined( params MeshModel[] models ) => CreateCombined( null, null, models );

		public static MeshModel CreateCombined( MeshModelMetadata metadata, byte[] thumbnail, params MeshModel[] models )
		{
			models = models ?? new MeshModel[0];
			if( metadata == null )
				metadata = models.Length == 1 ? models[0].Metadata.Clone() : MeshModelMetadata.CreateCombined( null, models.Select( m => m.Metadata ).ToArray() );
			return new MeshModel( metadata, thumbnail ?? models.Select( m => m.Thumbnail ).FirstOrDefault( t => t != null ), models.SelectMany( m => m.Parts ) );
		}

		/// <summary>
		/// A part with the meshes and edges of this model's first part and the given value lists.
		/// </summary>
		public MeshModelPart ToMeshModelPart( IEnumerable<MeshValueList> meshValues )
		{
			var first = Parts.FirstOrDefault();
			return new MeshModelPart( Metadata.Clone(), first?.Meshes, first?.Edges, meshValues, Thumbnail );
		}

		/// <summary>
		/// Names the model (and a single part) after the file it was loaded from, without the mesh model extension.
		/// </summary>
		public void SynchronizeMetadataName( string fileName )
		{
			var name = MeshModelExtensions.GetNameWithoutCadExtension( Path.GetFileName( fileName ?? "" ) );
			Metadata.Name = name;
			if( Parts.Count == 1 )
				Parts[0].Metadata.Name = name;
		}

		public void Serialize( Stream stream ) => MeshModelFile.Write( this, stream );

		public byte[] Serialize()
		{
			using( var stream = new MemoryStream() )
			{
				Serialize( stream );
				return stream.ToArray();
			}
		}

		public static MeshModel Deserialize( Stream stream ) => MeshModelFile.Read( stream );
	}
}

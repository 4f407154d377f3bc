// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModelPart: one part of a mesh model with its
// meshes, edges, vertex value lists and preview image.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	public sealed class MeshModelPart
	{
		public MeshModelPart( MeshModelMetadata metadata, IEnumerable<Mesh> meshes, IEnumerable<Edge> edges = null, IEnumerable<MeshValueList> meshValues = null, byte[] thumbnail = null )
		{
			Meshes = ( meshes ?? Enumerable.Empty<Mesh>() ).ToArray();
			Edges = ( edges ?? Enumerable.Empty<Edge>() ).ToArray();
			MeshValues = ( meshValues ?? Enumerable.Empty<MeshValueList>() ).ToArray();
			Thumbnail = thumbnail;

			// The given metadata is kept when it fits; otherwise a copy is adjusted, so shared metadata never changes.
			metadata = metadata ?? new MeshModelMetadata();
			var entries = MeshValues.Select( v => v.Entry ).ToArray();
			if( metadata.PartCount != 1 || !metadata.MeshValueEntries.SequenceEqual( entries ) || metadata.TriangulationHash == Guid.Empty )
			{
				metadata = metadata.Clone();
				metadata.PartCount = 1;
				metadata.MeshValueEntries = entries;
				if( metadata.TriangulationHash == Guid.Empty )
					metadata.TriangulationHash = MeshModelFile.ComputeTriangulationHash( Meshes );
			}

			Metadata = metadata;
		}

		public MeshModelMetadata Metadata { get; }
		public Mesh[] Meshes { get; }
		public Edge[] Edges { get; }
		public MeshValueList[] MeshValues { get; }
		public byte[] Thumbnail { get; set; }

		/// <summary>
		/// The axis-aligned box around all mesh vertices (Rect3F.Empty without vertices).
		/// </summary>
		public Rect3F Bounds => Rect3F.FromCoordinates( Meshes.Select( m => m.PositionData ) );

		public IEnumerable<MeshValueList> GetMeshValueLists( string dataType ) => MeshValues.Where( v => string.Equals( v.Entry.DataType, dataType, StringComparison.OrdinalIgnoreCase ) );

		public bool ContainsMeshValueList( string dataType ) => GetMeshValueLists( dataType ).Any();

		/// <summary>
		/// A mesh model that consists of this part.
		/// </summary>
		public MeshModel ToMeshModel() => MeshModel.FromMeshModelPart( this );
	}
}

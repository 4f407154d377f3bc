// Stand-in for the outside helper methods of Zenlelio.WELVIREL.PiWeb.MeshModel for names, thumbnails and parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	public static class MeshModelExtensions
	{
		/// <summary>
		/// The file extensions of mesh model files.
		/// </summary>
		public static readonly string[] CadExtensions = { ".meshModel" };

		/// <summary>
		/// The name without a mesh model file extension ("Part.meshModel" gives "Part").
		/// </summary>
		public static string GetNameWithoutCadExtension( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return name ?? "";
			var extension = Path.GetExtension( name );
			return CadExtensions.Any( e => string.Equals( e, extension, StringComparison.OrdinalIgnoreCase ) ) ? name.Substring( 0, name.Length - extension.Length ) : name;
		}

		/// <summary>
		/// A name for a model made of the given parts: their names joined with ", ", plus the mesh model extension.
		/// </summary>
		public static string GenerateModelName( this IEnumerable<MeshModelPart> parts )
		{
			var names = ( parts ?? Enumerable.Empty<MeshModelPart>() ).Select( p => p?.Metadata.Name ).Where( n => !string.IsNullOrEmpty( n ) ).Distinct().ToArray();
			return ( names.Length == 0 ? "Model" : string.Join( ", ", names ) ) + CadExtensions[0];
		}

		/// <summary>
		/// The preview image of a serialized mesh model, or null.
		/// </summary>
		public static byte[] ExtractThumbnail( this Stream stream ) => MeshModelFile.ReadThumbnail( stream );
	}
}

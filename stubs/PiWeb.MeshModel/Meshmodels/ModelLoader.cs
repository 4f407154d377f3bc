// Stand-in for the outside static class Zenlelio.WELVIREL.PiWeb.Meshmodels.ModelLoader: loads CAD files. This
// stand-in reads the mesh model format of PiWeb.MeshModel (.meshModel); other CAD formats are not supported.
using System;
using System.IO;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	public enum ModelFileFormat
	{
		Unknown,
		MeshModel
	}

	public static class ModelLoader
	{
		/// <summary>
		/// The filter for file dialogs that lists the supported CAD files.
		/// </summary>
		public static string SupportedFilesFilter => "Mesh models (*.meshModel)|*.meshModel";

		public static ModelFileFormat GetModelFileFormat( string fileName )
		{
			var extension = Path.GetExtension( fileName ?? "" );
			return string.Equals( extension, ".meshModel", StringComparison.OrdinalIgnoreCase ) ? ModelFileFormat.MeshModel : ModelFileFormat.Unknown;
		}

		public static MeshModel.MeshModel LoadModel( string fileName )
		{
			using( var stream = File.OpenRead( fileName ) )
				return LoadModel( fileName, stream );
		}

		/// <summary>
		/// Loads a CAD file; null when its format is not supported. The notifier (may be null) gets the progress.
		/// </summary>
		public static MeshModel.MeshModel LoadModel( string fileName, Notifier notifier, bool setNameFromFile )
		{
			if( GetModelFileFormat( fileName ) == ModelFileFormat.Unknown )
				return null;
			using( notifier?.PushScope( 1 ) )
			{
				var model = LoadModel( fileName );
				if( model != null && setNameFromFile )
					model.Metadata.Name = MeshModelExtensions.GetNameWithoutCadExtension( Path.GetFileName( fileName ) );
				notifier?.SetProgress();
				return model;
			}
		}

		public static MeshModel.MeshModel LoadModel( string fileName, byte[] data )
		{
			if( data == null )
				return null;
			using( var stream = new MemoryStream( data, false ) )
				return LoadModel( fileName, stream );
		}

		public static MeshModel.MeshModel LoadModel( string fileName, Stream stream )
		{
			return GetModelFileFormat( fileName ) == ModelFileFormat.MeshModel ? MeshModel.MeshModel.Deserialize( stream ) : null;
		}
	}
}

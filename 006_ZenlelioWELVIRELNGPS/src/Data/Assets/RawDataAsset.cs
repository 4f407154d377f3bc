namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System;
	using System.IO;
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb;
	using Zenlelio.WELVIREL.PiWeb.MeshModel;

	/// <summary>
	/// Defines class <see cref="RawDataAsset"/> that loads a mesh model from a <see cref="RawDataMeshModelConnector"/>.
	/// </summary>
	public class RawDataAsset : Asset
	{
		#region + Attributes
		private readonly byte[] _Thumbnail;
		private readonly RawDataMeshModelConnector _RawDataConnector;
		private MeshModel _Cache;
		#endregion

		#region + Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RawDataAsset"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="thumbnail">The thumbnail.</param>
		/// <param name="rawDataConnector">The raw data connector.</param>
		/// <param name="repository">The repository.</param>
		public RawDataAsset( string name, byte[] thumbnail, RawDataMeshModelConnector rawDataConnector, AssetRepository repository )
			: base( Guid.NewGuid(), MeshModelAssetSource.RawData, repository )
		{
			_Thumbnail = thumbnail;
			_RawDataConnector = rawDataConnector;

			FileName = name;
			Name = Path.GetFileNameWithoutExtension( name );
		}
		#endregion

		#region #Methods

		/// <summary>
		/// Gets the thumbnail.
		/// </summary>
		/// <returns></returns>
		protected override byte[] GetThumbnail()
		{
			return _Thumbnail;
		}

		/// <inheritdoc />
		public override MeshModel GetMeshModel()
		{
			// The first loaded model is cached and never refreshed, and a null result is not
			// cached, so it is loaded again on the next call.
			if( _Cache!= null )
			{
				return _Cache;
			}

			MeshModel model = _RawDataConnector.LoadModel( FileName );
			_Cache = model;

			return model;
		}

		/// <inheritdoc />
		public override MeshModelPart GetMeshModelPart()
		{
			// This throws when the connector returns no model, because Parts is read on a null
			// value.
			return GetMeshModel().Parts.FirstOrDefault();
		}

		#endregion
	}
}

namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.PiWeb.MeshModel;
	using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;

	/// <summary>
	/// Represents an mesh model asset in report.
	/// </summary>
	public class ElementAsset : Asset
	{
		#region + Attributes
		private readonly MemoryEfficientCadData _Data;
		#endregion

		#region + Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ElementAsset"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="repository">The repository.</param>
		/// <param name="element">The element.</param>
		public ElementAsset(MemoryEfficientCadData data, AssetRepository repository, ICadElement element)
			: base( data.Metadata.Guid, MeshModelAssetSource.Element, repository )
		{
			// Element is fixed at construction; the asset id comes from the data's metadata Guid,
			// so two assets built from the same data share an id.
			Element = element;
			_Data = data;
			FileName = data.Name;
			Name = data.Metadata.Name;
		}
		#endregion

		#region + Properties
		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <value>
		/// The element.
		/// </value>
		public ICadElement Element
		{
			get;
		}

		/// <summary>
		/// Gets or sets the update status.
		/// </summary>
		/// <value>
		/// The update status.
		/// </value>
		public MeshModelPartUpdate UpdateStatus
		{
			get;
			set;
		}
		#endregion

		#region #Methods

		/// <summary>
		/// Gets the thumbnail.
		/// </summary>
		/// <returns></returns>
		protected override byte[] GetThumbnail()
		{
			return _Data.Thumbnail;
		}

		/// <inheritdoc />
		public override MeshModel GetMeshModel()
		{
			// Data without a serialized mesh yields no single model here, even if it carries
			// parts.
			if (_Data == null || !_Data.HasSerializedMesh)
			{
				return null;
			}
			return _Data.GetMeshModel();
		}

		/// <inheritdoc />
		public override MeshModelPart GetMeshModelPart()
		{
			// Unlike GetMeshModel, this does not check HasSerializedMesh first; it returns null
			// only when there is no data or the data yields no model.
			MeshModel meshModel = _Data?.GetMeshModel();
			if (meshModel == null)
			{
				return null;
			}
			return meshModel.Parts.FirstOrDefault();
		}

		#endregion
	}
}

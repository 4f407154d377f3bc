namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.PiWeb.MeshModel;
	using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;

	/// <summary>
	/// Represents a mesh model asset in report.
	/// </summary>
	public class ReportAsset : Asset
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportAsset"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="updateSettings">The update settings.</param>
		/// <param name="repository">The repository.</param>
		public ReportAsset( MemoryEfficientCadData data, MeshModelUpdateSettings updateSettings, AssetRepository repository )
			: base( data.Metadata.Guid, MeshModelAssetSource.Report, repository )
		{
			Data = data;

			// Usages starts empty, and the code here never adds to it.
			Usages = new List<ICadElement>();

			FileName = data.Name;
			Name = data.Metadata.Name;

			UpdateSettings = updateSettings;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the mesh model parts, contained by this mesh model asset.
		/// </summary>
		/// <value>
		/// The mesh model parts.
		/// </value>
		public MemoryEfficientCadData Data { get; }

		/// <summary>
		/// Gets or sets the usages.
		/// </summary>
		/// <value>
		/// The usages.
		/// </value>
		public List<ICadElement> Usages
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets a value indicating whether this instance has usages.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has usages; otherwise, <c>false</c>.
		/// </value>
		public bool HasUsages => Usages?.Any() == true;

		/// <summary>
		/// Gets or sets the update status.
		/// </summary>
		/// <value>
		/// The update status.
		/// </value>
		public MeshModelPartUpdate UpdateStatus { get; set; }

		/// <summary>
		/// Gets the update settings.
		/// </summary>
		/// <value>
		/// The update settings.
		/// </value>
		public MeshModelUpdateSettings UpdateSettings
		{
			get;
			protected set;
		}
		#endregion

		#region Methods

		/// <inheritdoc />
		protected override byte[] GetThumbnail()
		{
			// This reads Data without a null check, although GetMeshModel allows Data to be null.
			return Data.Thumbnail;
		}

		/// <inheritdoc />
		public override MeshModel GetMeshModel()
		{
			if (Data == null || !Data.HasSerializedMesh)
			{
				return null;
			}
			return Data.GetMeshModel();
		}

		/// <inheritdoc />
		public override MeshModelPart GetMeshModelPart()
		{
			// Unlike GetMeshModel, this does not check HasSerializedMesh before loading.
			MeshModel meshModel = Data?.GetMeshModel();
			if (meshModel == null)
			{
				return null;
			}
			return meshModel.Parts.FirstOrDefault();
		}

		#endregion
	}
}

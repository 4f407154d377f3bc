namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System;

	/// <summary>
	/// Defines class <see cref="MeshModelPreviewAsset"/> that hold the preview data for an <see cref="AssetRepository"/>.
	/// </summary>
	public class MeshModelPreviewAsset : IAsset
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MeshModelPreviewAsset"/> class.
		/// </summary>
		/// <param name="meshModelName">Name of the mesh model.</param>
		public MeshModelPreviewAsset(string meshModelName)
		{
			// Each instance gets a new Guid, so two previews of the same model name are never
			// equal.
			Id = Guid.NewGuid();

			MeshModelName = meshModelName;
		}

		/// <summary>
		/// Gets the name of the mesh model.
		/// </summary>
		/// <value>
		/// The name of the mesh model.
		/// </value>
		public string MeshModelName
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance has thumbnail.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has thumbnail; otherwise, <c>false</c>.
		/// </value>
		public bool HasThumbnail => Thumbnail != null;

		/// <summary>
		/// Gets or sets the thumbnail.
		/// </summary>
		/// <value>
		/// The thumbnail.
		/// </value>
		public byte[] Thumbnail
		{
			get;
			set;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// Equality and hashing use only Id, so changing Thumbnail does not affect membership
			// in sets.
			return obj is MeshModelPreviewAsset meshModelAsset && meshModelAsset.Id == Id;
		}

		/// <inheritdoc />
		public Guid Id
		{
			get;
		}
		/// <inheritdoc />
		public object Asset => MeshModelName;
	}
}

/*
 * Base for assets identified by a Guid and tied to a mesh model source and a repository;
 * subclasses supply the thumbnail bytes, the mesh model and the mesh model part.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	public abstract class Asset
	{
		protected Asset( Guid id, MeshModelAssetSource source, AssetRepository repository )
		{
			Repository = repository;
			Id = id;
			Source = source;
		}

		public AssetRepository Repository { get; }

		/// <summary>
		/// Reads Thumbnail, which calls GetThumbnail on every access, so checking HasThumbnail and
		/// then reading Thumbnail runs the subclass code twice.
		/// </summary>
		public bool HasThumbnail => Thumbnail != null;

		public byte[] Thumbnail => GetThumbnail();

		protected abstract byte[] GetThumbnail();

		public string FileName { get; protected set; }

		public string Name { get; protected set; }

		public MeshModelAssetSource Source { get; }

		public Guid Id { get; }

		public bool IsUsedInElement { get; set; }

		public abstract MeshModel GetMeshModel();

		public abstract MeshModelPart GetMeshModelPart();
	}
}

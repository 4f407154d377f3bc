// Stand-in for the outside types Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModelStatus and MeshModelPartUpdate: the result
// of checking a stored CAD model against its source.
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	/// <summary>
	/// The state of a stored model compared with its source; NewVersion and NewVersionAvailable are the spellings the
	/// callers use for the same state.
	/// </summary>
	public enum MeshModelStatus
	{
		None,
		OK,
		NewVersion,
		NewVersionAvailable = NewVersion,
		Missing
	}

	public sealed class MeshModelPartUpdate
	{
		public MeshModelPartUpdate( Guid oldModelUuid, string name, MeshModelPart[] newModels, string fileName, MeshModelStatus status )
		{
			OldModelUuid = oldModelUuid;
			Name = name ?? "";
			NewModels = newModels ?? new MeshModelPart[0];
			FileName = fileName ?? "";
			Status = status;
		}

		/// <summary>
		/// The identity of the stored model the update replaces.
		/// </summary>
		public Guid OldModelUuid { get; }

		public string Name { get; }

		/// <summary>
		/// The parts of the new version (empty unless Status is NewVersion).
		/// </summary>
		public MeshModelPart[] NewModels { get; }

		public string FileName { get; }

		public MeshModelStatus Status { get; }
	}
}

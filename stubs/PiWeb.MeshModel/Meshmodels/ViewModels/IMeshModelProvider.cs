// Stand-in for the outside interfaces Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels.IMeshModelProvider and
// IBidirectionalMeshModelConnector: sources of CAD models that a CAD view can list, preview, load (and store).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public interface IMeshModelProvider
	{
		Task<IEnumerable<string>> GetAvailableModelsAsync( CancellationToken ct );

		Task<byte[]> GetThumbnailAsync( string fileName, CancellationToken ct );

		MeshModel.MeshModel LoadModel( string name );
	}

	public interface IBidirectionalMeshModelConnector : IMeshModelProvider
	{
		event EventHandler AvailableModelsChanged;

		Task UploadModel( MeshModelPart model );
	}
}

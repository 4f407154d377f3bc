namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
	using Zenlelio.WELVIREL.PiWeb.MeshModel;
	using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;

	/// <summary>
	/// Implements a <see cref="IMeshModelProvider"/> that load the mesh model from QDB raw data stream.
	/// </summary>
	public class QdbMeshModelProvider : IMeshModelProvider
	{
		#region + Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="QdbMeshModelProvider"/> class.
		/// </summary>
		/// <param name="rawDataService">The raw data service.</param>
		/// <param name="page">The page for selecting the related raw data.</param>
		/// <exception cref="System.ArgumentNullException">rawDataService</exception>
		public QdbMeshModelProvider(IRawDataService rawDataService, Page page)
		{
			_RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
			_Page = page ?? throw new ArgumentNullException(nameof(page));
		}
		#endregion

		#region + Methods

		private RawDataMeshModelConnector GetConcreteMeshModelProvider()
		{
			// A new connector is built for each call, so it picks up the page's current data
			// bindings every time.
			return new RawDataMeshModelConnector(_RawDataService)
			{
				TargetEntities = GetRawDataTargetEntitiesForPage().ToArray()
			};
		}

		private IEnumerable<RawDataTargetEntity> GetRawDataTargetEntitiesForPage()
		{
			// The target entities come from the parent parts bound across all the page's layers,
			// without requesting data.
			return _Page.GetPageDataBindingInformationForAllLayer( RequestDataMode.None, false ).ParentPartsFromDataBinding
				.Select( RawDataHelper.GetRawDataTargetEntity ).ToList();
		}

		/// <inheritdoc />
		public async Task<byte[]> GetThumbnailAsync( string fileName, CancellationToken ct )
		{
			return await GetConcreteMeshModelProvider().GetThumbnailAsync( fileName, ct );
		}

		/// <inheritdoc />
		async Task<IEnumerable<string>> IMeshModelProvider.GetAvailableModelsAsync( CancellationToken ct )
		{
			return await GetConcreteMeshModelProvider().GetAvailableModelsAsync( ct );
		}

		/// <inheritdoc />
		public MeshModel LoadModel( string name )
		{
			return GetConcreteMeshModelProvider().LoadModel( name );
		}

		#endregion
		#region + Attributes
		/// <summary>
		/// Both fields are set in the constructor and are never null, since it throws on null.
		/// </summary>
		private readonly IRawDataService _RawDataService;
		private readonly Page _Page;
		#endregion
	}
}

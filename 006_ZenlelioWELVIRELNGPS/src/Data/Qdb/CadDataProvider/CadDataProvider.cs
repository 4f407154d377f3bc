/*
 * Turns the entities bound to a data binding source into CAD location records. Each bound entity
 * is expanded through the lookup service into its dependent entities, and duplicates are removed.
 * Each remaining entity is paired with its path and its 3D CAD location or 2D drawing target, with
 * the origin used when that value is missing.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using System;
using System.Linq;

using Point3D = System.Windows.Media.Media3D.Point3D;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider
{
	public class CadDataProvider : ICadDataProvider
	{
		#region Members (2) 

		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly IDataBindingService _DataBindingService;
		#endregion Members 

		#region Constructors (1) 

		public CadDataProvider(IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService)
		{
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
		}

		#endregion Constructors 

		#region Methods (3) 

		#region Public Methods (3) 

		public CadLocation[] GetCadLocations(IDataBindingSource source)
		{
			// Distinct runs on the dependent entities, before the records are built, so an entity
			// reached from several bound entities appears once.
			return _DataBindingService.GetEntities(source).SelectMany(entity => _InspectionPlanLookupService.GetDependentCadLocationEntities(entity)).Distinct().Select(e => new CadLocation(e.Path, e.GetCadLocation() ?? new Point3D(0, 0, 0))).ToArray();
		}

		public CadLocation[] GetCadDrawingTargets(IDataBindingSource source)
		{
			// Uses drawing-target dependents and their 2D targets; a missing target becomes (0,
			// 0).
			return _DataBindingService.GetEntities(source).SelectMany(entity => _InspectionPlanLookupService.GetDependentDrawingTargetEntities(entity)).Distinct().Select(e => new CadLocation(e.Path, e.GetDrawingTarget() ?? new System.Windows.Point(0, 0))).ToArray();
		}

		public (CadLocation, IInspectionPlanEntity)[] GetCadLocationEntities(IDataBindingSource source)
		{
			// Same query as GetCadLocations, but each record is returned together with its entity.
			return _DataBindingService.GetEntities(source).SelectMany(entity => _InspectionPlanLookupService.GetDependentCadLocationEntities(entity)).Distinct().Select(e => (new CadLocation(e.Path, e.GetCadLocation() ?? new Point3D(0, 0, 0)), e)).ToArray();
		}
		#endregion Public Methods 

		#endregion Methods 
	}
}

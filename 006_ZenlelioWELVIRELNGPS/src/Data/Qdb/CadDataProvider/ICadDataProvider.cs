/*
 * Takes a data binding source and returns its CAD locations, its drawing targets, and pairs of CAD
 * location with inspection plan entity.
 */
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider {
	public interface ICadDataProvider {
		CadLocation[] GetCadLocations(IDataBindingSource source);
		CadLocation[] GetCadDrawingTargets(IDataBindingSource source);
		(CadLocation, IInspectionPlanEntity)[] GetCadLocationEntities(IDataBindingSource source);
	}
}

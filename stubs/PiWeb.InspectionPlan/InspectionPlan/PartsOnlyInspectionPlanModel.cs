// Stand-in for the outside inspection plan library: the parts of a data service's inspection plan, without characteristics.
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class PartsOnlyInspectionPlanModel : InspectionPlanModel
	{
		public PartsOnlyInspectionPlanModel( IQualityDatabaseFactory factory )
			: base( factory )
		{ }

		protected override bool FetchCharacteristics => false;
	}
}

// Stand-in for the data-service client library: parts and characteristics are the same if their uuids are.
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Common
{
	public sealed class InspectionPlanBaseComparer : IEqualityComparer<InspectionPlanBase>
	{
		public bool Equals( InspectionPlanBase x, InspectionPlanBase y ) => x is null ? y is null : y is not null && x.Uuid == y.Uuid;

		public int GetHashCode( InspectionPlanBase obj ) => obj?.Uuid.GetHashCode() ?? 0;
	}
}

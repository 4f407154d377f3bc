/*
 * Compares inspection plan entities by Uuid, so two separate objects for the same entity count as
 * equal, and takes the hash code from that Uuid to match.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class InspectionPlanEntityEqualityComparer : IEqualityComparer<IInspectionPlanEntity>
	{
		public static readonly InspectionPlanEntityEqualityComparer Default = new InspectionPlanEntityEqualityComparer();

		public bool Equals( [CanBeNull] IInspectionPlanEntity x, [CanBeNull] IInspectionPlanEntity y )
		{
			return ReferenceEquals( x, y ) || (x != null && y != null && Equals( x.Uuid, y.Uuid ));
		}

		public int GetHashCode( [NotNull] IInspectionPlanEntity obj )
		{
			return obj.Uuid.GetHashCode();
		}
	}
}

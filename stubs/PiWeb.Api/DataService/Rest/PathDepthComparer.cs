// Stand-in for the data-service client library: orders paths (or entities by their paths) shallow first.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class PathDepthComparer : IComparer<PathInformation>
	{
		public static int Comparison( PathInformation x, PathInformation y ) => ( x?.Count ?? -1 ).CompareTo( y?.Count ?? -1 );

		public static int Comparison( InspectionPlanBase x, InspectionPlanBase y ) => Comparison( x?.Path, y?.Path );

		public int Compare( PathInformation x, PathInformation y ) => Comparison( x, y );
	}
}

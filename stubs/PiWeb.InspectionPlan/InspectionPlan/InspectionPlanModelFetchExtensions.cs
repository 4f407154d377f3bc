// Stand-in for the outside inspection plan library: the other forms in which callers ask a model to fetch entities
// (for the measurement value editor and the inspection plan editor menu).
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public static class InspectionPlanModelFetchExtensions
	{
		/// <summary>Fetches the entities below <paramref name="partPaths"/>; with <paramref name="childrenOnly"/>, only their direct children.</summary>
		public static void FetchAll( this IAbstractInspectionPlanModel model, bool childrenOnly, PathInformation[] partPaths )
		{
			model.FetchAll( null, !childrenOnly, partPaths );
		}

		/// <summary>Fetches the entities below <paramref name="paths"/>; the fetch stops when <paramref name="cancellation"/> is cancelled.</summary>
		public static void FetchAll( this IAbstractInspectionPlanModel model, CancellationTokenWrapper cancellation, bool recursive, params PathInformation[] paths )
		{
			var e = new CancelEventArgs();
			using( cancellation?.Token.Register( () => e.Cancel = true ) )
				model.FetchAll( e, recursive, paths );
		}
	}
}

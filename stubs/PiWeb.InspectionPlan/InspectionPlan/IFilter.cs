// Stand-in for the outside inspection plan library: a filter of inspection plan entities.
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public interface IFilter
	{
		event EventHandler<EventArgs> Changed;

		/// <summary>The part below which the entities lie, or null.</summary>
		PathInformation Root { get; }

		/// <summary>Whether the entity itself meets the filter.</summary>
		bool IsDirectMatch( IInspectionPlanEntity entity );

		/// <summary>Begins a batch of <see cref="IsDirectMatch"/> calls.</summary>
		void BeginFilterOperation();

		void EndFilterOperation();
	}
}

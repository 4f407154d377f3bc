// Stand-in for the data-service client library: whether queries return measured or aggregated measurements.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>The empty selection counts as <see cref="NonAggregationMeasurements"/>.</summary>
	[Flags]
	public enum AggregationMeasurementSelection
	{
		NonAggregationMeasurements = 1,
		AggregationMeasurements = 2,
		All = NonAggregationMeasurements | AggregationMeasurements,

		/// <summary>Other names the callers use.</summary>
		OnlySource = NonAggregationMeasurements,
		OnlyAggregated = AggregationMeasurements,
		Measurements = NonAggregationMeasurements,
		ExcludeAggregation = NonAggregationMeasurements,
		Original = NonAggregationMeasurements,
		AggregationOnly = AggregationMeasurements,
		SearchModified = AggregationMeasurements
	}
}

// Stand-in for the outside enum Common.WellKnownControlChartInterval (for the control chart coverage intervals): the coverage intervals of control charts with a fixed meaning.
namespace Common
{
	public enum WellKnownControlChartInterval
	{
		/// <summary>Three standard deviations on each side of the average.</summary>
		StandardInterval3Sigma
	}
}

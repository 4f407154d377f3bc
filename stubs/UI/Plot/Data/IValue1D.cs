// Stand-in for the outside interface Zenlelio.WELVIREL.Plot.Data.IValue1D: one plotted value on a single axis,
// null where nothing was measured. (for the plot data items of part 006)
namespace Zenlelio.WELVIREL.Plot.Data
{
	public interface IValue1D
	{
		double? Value { get; }
	}
}

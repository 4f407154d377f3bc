/*
 * Two-valued orientation for partitioning; Vertical is the zero default.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public enum PartitionDirection
	{
		Vertical,
		Horizontal,
	}
}

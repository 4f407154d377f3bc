/*
 * Modes for applying search criteria, numbered zero to three with None first.
 */
namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	public enum ApplySearchCriteriaMode
	{
		None = 0,
		Page = 1,
		Element = 2,
		Msel = 3
	}
}

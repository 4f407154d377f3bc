/*
 * A statistical variable yields either one overall result or a list.
 */
namespace Zenlelio.WELVIREL.Globals.Statistics {
	public enum StatisticalSystemVarResultType {
		Overall,
		List
	}
}

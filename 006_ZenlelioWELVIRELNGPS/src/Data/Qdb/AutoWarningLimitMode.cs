/*
 * How warning limits are placed automatically: not at all, by nominal value, or by the middle of
 * tolerance.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public enum AutoWarningLimitMode {
		None,
		ByNominalValue,
		ByMiddleOfTolerance
	}
}

/*
 * Receives a message and returns a bool for whether to go on.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public delegate bool UpgradeRequiredCallback(string message);
}

// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Util.ISyncState: an item that knows how it differs
// from the data it was read from.
namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public interface ISyncState
	{
		DataChange SyncState { get; }
	}
}

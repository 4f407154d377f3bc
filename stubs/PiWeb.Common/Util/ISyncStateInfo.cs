// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Util.ISyncStateInfo: an ISyncState that also tells
// the state of each of its properties.
namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public interface ISyncStateInfo : ISyncState
	{
		DataChange this[string propertyName] { get; }
	}
}

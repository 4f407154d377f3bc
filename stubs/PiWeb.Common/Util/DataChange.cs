// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.Common.Util.DataChange: how an edited item differs from the data
// it was read from.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	[Flags]
	public enum DataChange
	{
		None = 0,
		Unchanged = None,
		Unmodified = None,
		NotChanged = None,
		Added = 1,
		Modified = 2,
		Dirty = Modified,
		Deleted = 4,
		AddedOrChanged = Added | Modified
	}
}

/*
 * Enums for snap borders, snap line orientation, snap policy and grid snapping mode.
 */
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	public enum SnapBorderType
	{
		Top,
		Bottom,
		Left,
		Right
	}

	public enum SnapLineOrientation
	{
		Horizontal,
		Vertical,
		None
	}

	public enum SnapLinePolicy
	{
		SnapToAll,

		SnapToSameTypeOnly
	}

	public enum SnappingMode
	{
		DefaultSnap,
		DefaultNoSnapToGrid,
		NeverSnapToGrid
	}
}

/*
 * X, Y and Z are 1 to 3, and their mirrored forms are the negatives, -1 to -3.
 */
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Globals {
	public enum CoordIdx {
		X = 1,
		Y,
		Z,

		Xmirror = -X,
		Ymirror = -Y,
		Zmirror = -Z
	}
}

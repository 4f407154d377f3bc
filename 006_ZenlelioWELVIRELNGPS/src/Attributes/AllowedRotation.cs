/*
 * Rotation axes are bit flags that combine: XY is 3, XYZ is 7, and All equals XYZ. AllowedTypes is
 * a plain two-way choice.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes {
	[Flags]
	public enum AllowedRotation {
		None = 0,
		X = 1,
		Y = 2,
		Z = 4,
		XY = X | Y,
		XZ = X | Z,
		YZ = Y | Z,
		XYZ = X | Y | Z,
		All = XYZ
	}

	public enum AllowedTypes {
		All,
		None
	}
}

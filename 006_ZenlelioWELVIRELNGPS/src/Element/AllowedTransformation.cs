using System;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Provides a collection of values restricting the transformation options of a graphical element within the context of
	/// floating mode.
	/// </summary>
	[Flags]
	public enum AllowedTransformation : byte
	{
		/// <summary>
		/// No transformation is allowed.
		/// </summary>
		None = 0x0,
		/// <summary>
		/// Sizing is allowed.
		/// </summary>
		Size = 0x1,
		/// <summary>
		/// Location change is allowed.
		/// </summary>
		Location = 0x2,
		/// <summary>
		/// Rotation is allowed.
		/// </summary>
		Rotation = 0x4,
		/// <summary>
		/// Shear is allowed.
		/// </summary>
		Shear = 0x8,
		/// <summary>
		/// Mirroring is allowed.
		/// </summary>
		Mirror = 0x10,
		/// <summary>
		/// Sizing and location change is allowed.
		/// </summary>
		Default = 0x3,
		/// <summary>
		/// Any transformation is allowed.
		/// </summary>
		All = 0x1f,
		/// <summary>
		/// Sizing that changes the aspect ratio is allowed.
		/// </summary>
		NonProportionalSizeChange = 0x20,
	}
}

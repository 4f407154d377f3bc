using System;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Defines how the direction is measured.
	/// </summary>
	[Flags]
	public enum DirPointType : byte
	{
		/// <summary>
		/// No side will be included.
		/// </summary>
		None = 0,

		/// <summary>
		/// Positive side of the given direction.
		/// </summary>
		Positive = 1 << 0,

		/// <summary>
		/// Negative side of the given direction.
		/// </summary>
		Negative = 1 << 1,

		/// <summary>
		/// Direction.
		/// </summary>
		Directions = Positive | Negative,

		/// <summary>
		/// Front side of the given direction.
		/// </summary>
		FrontSide = 1 << 2,

		/// <summary>
		/// Backside of the given direction.
		/// </summary>
		BackSide = 1 << 3,

		/// <summary>
		/// Front- and backside of the given direction.
		/// </summary>
		Sides = FrontSide | BackSide,

		/// <summary>
		/// A point without a measured value.
		/// </summary>
		NotMeasured = 1 << 4,

		/// <summary>
		/// A point of the delta line (one unit of deviation), not of the plot data.
		/// </summary>
		DeltaLine = 1 << 5
	}
}

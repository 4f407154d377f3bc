using System;

namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// Constants shared by the whole program.
	/// </summary>
	public static class GlobalConstants
	{
		/// <summary>
		/// Factor that converts an angle in degrees to radians.
		/// </summary>
		public const double DegToRad = Math.PI / 180.0;
	}
}

using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Represents the different modes for calculating height-based parameters.
	/// </summary>
	[TypeConverter( typeof( LocalizableEnumConverter ) )]
	public enum HeightCalculationMode : int
	{
		/// <summary>
		/// Zero makes scale-distance-dependent the default for unset values.
		/// </summary>
		ScaleDistanceDependent = 0,

		TextHeightDependent = 1,

		/// <summary>
		/// Only this mode implies a height entered by the user.
		/// </summary>
		Userdefined = 2,
	}
}

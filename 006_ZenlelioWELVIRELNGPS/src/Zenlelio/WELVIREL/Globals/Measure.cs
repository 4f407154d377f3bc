/*
 * Enumerations for the kind of measure, the measuring unit, the unit prefix, and how length and
 * angle values are shown.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Globals {
	public enum TypeOfMeasure {
		None,
		Length,
		Angle
	}

	public enum MeasuringUnit {
		Meter,
		Inch,
		Percent,
		Degrees,
		Radians
	}

	public enum UnitPrefix {
		None,
		Milli,
		Micro,
		Nano
	}
	
	/// <summary>
	/// Pairs each type of measure with a unit, where angles can be decimal degrees,
	/// degree-minute-second or radians.
	/// </summary>
	public enum TypeOfMeasureUnit {
		None,
		LengthAsMm,
		LengthAsInch,
		AngleAsDecimalDegree,
		AngleAsDegreeMinuteSecond,
		AngleAsRadian
	}
}

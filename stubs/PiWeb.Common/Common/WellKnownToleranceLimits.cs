// Stand-in for the outside enum Common.WellKnownToleranceLimits: the kinds of limits that a value is shown against.
namespace Common
{
	public enum WellKnownToleranceLimits
	{
		None,
		Default,
		Nominal,
		Tolerance,
		ToleranceLimit,
		ToleranceLimits,
		LowerTolerance,
		UpperTolerance,
		Warning,
		WarningLimit,
		WarningLimits,
		Control,
		ControlLimit,
		LowerControl,
		UpperControl,
		Scrap,
		ScrapLimit,
		LowerSpecification,
		UpperAndLowerSpecification,
		Symmetric,
		Interval,
		Active,
		Base,
		Green,
		OutOfTolerance,
		Tt,
		WithinSize
	}
}

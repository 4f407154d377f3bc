// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus.MeasuredValueStatus: where a measured value
// lies against the limits of its characteristic. The names are the status ids that measurements count their values by
// (see SimpleMeasurementStatus).
namespace Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus
{
	public enum MeasuredValueStatus
	{
		InTolerance,
		OutOfWarning,
		OutOfTolerance
	}
}

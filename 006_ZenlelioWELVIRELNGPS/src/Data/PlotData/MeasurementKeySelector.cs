using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData
{
	/// <summary>
	/// Gives the key under which a measurement is matched with the values of other
	/// characteristics, e.g. its primary measurement attribute or its UUID.
	/// </summary>
	public delegate object MeasurementKeySelector(GroupedMeasurement measurement);
}

// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.Common.DateTime.TimeSpanInterval: the unit of a relative date.
namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	public enum TimeSpanInterval
	{
		Unknown,
		Minutes,
		Hours,
		Days,
		Weeks,
		Months,
		Years
	}
}

// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.ProgressMode: how a progress display
// shows the reports of a notifier.
namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	public enum ProgressMode
	{
		Indeterminate,
		Determinate,
		Percentage,
		RelativePercent,
		Absolute,
		DiscreteAbsolute,
		Overall,
		Info,
		Edit
	}
}

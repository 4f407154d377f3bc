// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.DateTimePicker: the date time picker of the toolkit, as the program styles it.
namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class DateTimePicker : Xceed.Wpf.Toolkit.DateTimePicker
	{
	}
}

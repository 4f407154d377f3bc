namespace Zenlelio.WELVIREL.PiWeb.UI
{
	using System.Windows;

	public partial class App : Application
	{
	}
}

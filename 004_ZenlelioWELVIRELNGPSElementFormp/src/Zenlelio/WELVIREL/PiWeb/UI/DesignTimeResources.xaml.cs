using System.Windows;

#pragma warning disable CS1591

namespace Zenlelio.WELVIREL.PiWeb.UI
{
	public partial class App : Application
	{
	}
}

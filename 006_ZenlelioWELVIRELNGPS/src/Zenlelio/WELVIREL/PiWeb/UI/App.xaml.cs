using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI {
	public partial class App : Application {}
}

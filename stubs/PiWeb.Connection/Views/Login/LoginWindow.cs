// Stand-in for the connection library: the sign-in window (a plain window; its view model is the DataContext).
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Views.Login
{
	public class LoginWindow : Window
	{ }
}

/*
 * Window code-behind whose event handler has the view model run its command that scrolls to the
 * selected variable.
 */
using System.Windows;
using Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables.Views {
	/// <summary>
	/// Interaction logic for SystemVariableExpressionWindow.xaml
	/// </summary>
	public partial class SystemVariableExpressionWindow : Window {
		public SystemVariableExpressionWindow() {
			InitializeComponent();
		}

		/// <summary>
		/// Does nothing when DataContext is null or of another type.
		/// </summary>
		private void SystemVariableExpressionWindow_OnLoaded( object sender, RoutedEventArgs e ) {
			( DataContext as SystemVariableExpressionViewModel )?.ScrollToSelectedVariableCommmand.Execute();
		}
	}
}

using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Views
{
	/// <summary>
	/// Details window opened from the link in a patchwork tooltip.
	/// </summary>
	public partial class AuditPatchWorkDetailsWindow : Window
	{
		public AuditPatchWorkDetailsWindow()
		{
			InitializeComponent();
		}

		private void CloseButton_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}

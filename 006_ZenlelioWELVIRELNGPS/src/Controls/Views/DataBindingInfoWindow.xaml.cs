namespace Zenlelio.WELVIREL.NGPS.Controls.Views
{
	/// <summary>
	/// Shows the data paths that an element is bound to (<see cref="ViewModels.DataBindingInfoViewModel"/>).
	/// </summary>
	public partial class DataBindingInfoWindow
	{
		public DataBindingInfoWindow()
		{
			InitializeComponent();
		}
	}
}

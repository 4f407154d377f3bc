// Stand-in for the outside inspection plan UI library: the window of the raw data editor, showing a RawDataEditorViewModel.
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views
{
	public class RawDataEditorWindow : Window
	{
		public RawDataEditorWindow()
		{
			Title = "Raw data";
			Width = 600;
			Height = 400;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}
	}
}

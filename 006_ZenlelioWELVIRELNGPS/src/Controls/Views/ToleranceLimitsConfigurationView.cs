using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Controls.Views
{
	/// <summary>
	/// The view of the tolerance limits configuration (ViewModels.ToleranceLimitsConfigurationViewModel); its
	/// texts are looked up under its name. Its layout is not part of the project, so the view is left plain.
	/// </summary>
	public class ToleranceLimitsConfigurationView : UserControl
	{
	}
}

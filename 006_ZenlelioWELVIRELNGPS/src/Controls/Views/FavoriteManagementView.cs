using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Controls.Views
{
	/// <summary>
	/// The view of the search criteria favorites (ViewModels.FavoriteManagementViewModel), set as its data
	/// context by its host. Its layout is not part of the project, so the view is left plain.
	/// </summary>
	public class FavoriteManagementView : UserControl
	{
	}
}

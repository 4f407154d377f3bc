using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Property
{
	/// <summary>
	/// The window that the info table setup property redirects to (its RedirectingViewType), shown
	/// with an <see cref="ViewModels.InfoTableSetupViewModel"/> as data context. Its layout is not
	/// part of the project, so the window is left plain.
	/// </summary>
	public class InfoTableSetupWindow : Window
	{
	}
}

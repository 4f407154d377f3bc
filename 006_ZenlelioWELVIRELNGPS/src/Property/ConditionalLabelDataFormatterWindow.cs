using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Property
{
	/// <summary>
	/// The window that the conditional formatter property redirects to (its RedirectingViewType),
	/// shown with the property's view model as data context. Its layout is not part of the
	/// project, so the window is left plain.
	/// </summary>
	public class ConditionalLabelDataFormatterWindow : Window
	{
	}
}

using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Property
{
	/// <summary>
	/// The window that the conditional formatter property redirects to (its RedirectingViewType),
	/// shown for the <see cref="ViewModels.ConditionalLabelDataFormatterViewModel"/> that the property's
	/// run command requests. The property keeps the edits only when the window returns true.
	/// </summary>
	public partial class ConditionalLabelDataFormatterWindow
	{
		public ConditionalLabelDataFormatterWindow()
		{
			InitializeComponent();
			Title = ResourceHelper.Get<ConditionalLabelDataFormatterWindow>("Title.Text");
			AddLabel.Text = ResourceHelper.Get<ConditionalLabelDataFormatterWindow>("AddLabel.Text");
			OkButton.Content = ResourceHelper.Get<ConditionalLabelDataFormatterWindow>("OkButton.Text");
			CancelButton.Content = ResourceHelper.Get<ConditionalLabelDataFormatterWindow>("CancelButton.Text");
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}

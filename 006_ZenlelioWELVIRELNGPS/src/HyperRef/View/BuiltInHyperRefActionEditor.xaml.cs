using System;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.BuiltInHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.BuiltInHyperRefActionViewModel"/>) as data context; it
	/// binds the type, the print and export options and the file name.
	/// </summary>
	public partial class BuiltInHyperRefActionEditor
	{
		public BuiltInHyperRefActionEditor()
		{
			InitializeComponent();

			TypeLabel.Text = ResourceHelper.Get<BuiltInHyperRefActionEditor>("TypeLabel.Text");
			PrintScaleLabel.Text = ResourceHelper.Get<BuiltInHyperRefActionEditor>("PrintScaleLabel.Text");
			ShowPrintDialogBox.Content = ResourceHelper.Get<BuiltInHyperRefActionEditor>("ShowPrintDialogBox.Text");
			CompressImagesBox.Content = ResourceHelper.Get<BuiltInHyperRefActionEditor>("CompressImagesBox.Text");
			OpenFileAfterExportBox.Content = ResourceHelper.Get<BuiltInHyperRefActionEditor>("OpenFileAfterExportBox.Text");
			UseFilenameBox.Content = ResourceHelper.Get<BuiltInHyperRefActionEditor>("UseFilenameBox.Text");
			TypeList.ItemsSource = Enum.GetValues(typeof(BuiltInHyperRefActionType));
			PrintScaleList.ItemsSource = Enum.GetValues(typeof(PrintScaleOptions));
		}
	}
}

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.FileOutputHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.FileOutputHyperRefActionViewModel"/>) as data context; it
	/// binds the file name and the content written to it.
	/// </summary>
	public partial class FileOutputHyperRefActionEditor
	{
		public FileOutputHyperRefActionEditor()
		{
			InitializeComponent();

			FilenameLabel.Text = ResourceHelper.Get<FileOutputHyperRefActionEditor>("FilenameLabel.Text");
			ContentLabel.Text = ResourceHelper.Get<FileOutputHyperRefActionEditor>("ContentLabel.Text");
		}
	}
}

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System.Linq;
	using GalaSoft.MvvmLight.CommandWpf;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.Meshmodels;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
	using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

	/// <summary>
	/// Editor of the path of a file shown by an element: the path can be typed, or chosen with a
	/// file dialog that lists the files of the metadata's filter, or the CAD files where the
	/// metadata gives none.
	/// </summary>
	public class ImagePathPropertyViewModel : TextWithCommandViewModelBase
	{
		public ImagePathPropertyViewModel(IPropertyConnector<string> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			// The dialog is opened through the messenger, as for the folder path editor.
			RunCommand = new RelayCommand(ChooseFile, false);
		}

		private void ChooseFileCallback(bool? successful, string[] files)
		{
			// A cancelled dialog leaves the text as it was.
			if (successful == true && files != null && files.Length > 0)
			{
				Text = files.First();
			}
		}

		private void ChooseFile()
		{
			var filter = (Metadata as PathPropertyMetadataAttribute)?.Filter;
			var message = new OpenFileDialogMessage(this, ChooseFileCallback)
						  {
							  Title = ResourceHelper.Get<ImagePathPropertyViewModel>("DialogTitle"),
							  MultiSelect = false,
							  EnsureFileExists = true,
							  FileName = Text,
							  Filters = OpenFileDialogMessage.ToFileExtensionFilters(string.IsNullOrEmpty(filter) ? ModelLoader.SupportedFilesFilter : filter, true)
						  };
			Messenger.Send(message);
		}
	}
}

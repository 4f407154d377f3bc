/*
 * Edits a string property as a folder path. Its command sends a folder-only, single-selection open
 * dialog message through the messenger, and the reply callback writes the chosen path to Text only
 * when the dialog reports success.
 */
namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System.Linq;
	using GalaSoft.MvvmLight.CommandWpf;
	using Zenlelio.WELVIREL.NGPS.Element.Types;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

	public class FolderPathPropertyViewModel : TextWithCommandViewModelBase
	{
		public FolderPathPropertyViewModel(IPropertyConnector<string> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			RunCommand = new RelayCommand(ChooseDirectory, false);
		}

		private void ChooseDirectoryCallback(bool? successful, string[] files)
		{
			// A null or false result leaves Text unchanged. Only the first entry is used, because
			// MultiSelect is off.
			if (successful.HasValue && successful.Value == true)
			{
				Text = files.First();
			}
		}

		private void ChooseDirectory()
		{
			var message = new PiWeb.UI.Messaging.OpenFileDialogMessage(this, ChooseDirectoryCallback)
						  {
							  Title     = ResourceHelper.Get<FolderPathPropertyViewModel>("DialogTitle"),
							  MultiSelect = false,
							  FoldersOnly = true
						  };
			// The result does not come back from Send; it arrives later through
			// ChooseDirectoryCallback.
			Messenger.Send(message);
		}
	}
}

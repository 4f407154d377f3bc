/*
 * Exposes a cloud instance's name and description, copied once at construction, plus an editable
 * User value that raises change notification.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class CloudInstanceViewModel : ViewModelBase<CloudInstance>
	{
		public CloudInstanceViewModel(CloudInstance model) : base(model)
		{
			Name = Model.Instance.Name;
			Description = Model.Instance.Description;
		}

		public string Name { get; }
		public string Description { get; }

		private string _User;

		public string User
		{
			get => _User;
			set => Set(ref _User, value);
		}
	}
}

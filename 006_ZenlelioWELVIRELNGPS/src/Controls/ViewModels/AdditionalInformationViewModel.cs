/*
 * Wraps an AdditionalInformation model so Name and Comment edits go straight to the model and
 * notify bound views; the parameterless constructor starts from an empty model.
 */
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class AdditionalInformationViewModel : ViewModelBase<AdditionalInformation>
	{
		public AdditionalInformationViewModel() : base(new AdditionalInformation())
		{
		}

		public AdditionalInformationViewModel(AdditionalInformation information) : base(information)
		{
		}

		public string Name
		{
			get => Model.Name;
			set
			{
				// Assigning an equal value returns early, so no change notification is raised.
				if (value == Model.Name) return;
				Model.Name = value;
				RaisePropertyChanged();
			}
		}

		public string Comment
		{
			get => Model.Comment;
			set
			{
				if (value == Model.Comment) return;
				Model.Comment = value;
				RaisePropertyChanged();
			}
		}
	}
}

using System;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.RawDataHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.RawDataHyperRefActionViewModel"/>) as data context; it
	/// binds the type, the entity and the file name.
	/// </summary>
	public partial class RawDataHyperRefActionEditor
	{
		public RawDataHyperRefActionEditor()
		{
			InitializeComponent();

			TypeLabel.Text = ResourceHelper.Get<RawDataHyperRefActionEditor>("TypeLabel.Text");
			EntityLabel.Text = ResourceHelper.Get<RawDataHyperRefActionEditor>("EntityLabel.Text");
			FilenameLabel.Text = ResourceHelper.Get<RawDataHyperRefActionEditor>("FilenameLabel.Text");
			TypeList.ItemsSource = Enum.GetValues(typeof(RawDataHyperRefActionType));
			EntityList.ItemsSource = Enum.GetValues(typeof(RawDataEntity));
		}
	}
}

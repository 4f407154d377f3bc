using System;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.PageFilterHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.PageFilterHyperRefActionViewModel"/>) as data context; it
	/// binds the type and the value.
	/// </summary>
	public partial class PageFilterHyperRefActionEditor
	{
		public PageFilterHyperRefActionEditor()
		{
			InitializeComponent();

			TypeLabel.Text = ResourceHelper.Get<PageFilterHyperRefActionEditor>("TypeLabel.Text");
			ValueLabel.Text = ResourceHelper.Get<PageFilterHyperRefActionEditor>("ValueLabel.Text");
			TypeList.ItemsSource = Enum.GetValues(typeof(PageFilterHyperRefActionType));
		}
	}
}

using System;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.SimpleNavigationHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.SimpleNavigationHyperRefActionViewModel"/>) as data
	/// context; the list picks its NavigationType.
	/// </summary>
	public partial class SimpleNavigationHyperRefActionEditor
	{
		public SimpleNavigationHyperRefActionEditor()
		{
			InitializeComponent();

			TypeLabel.Text = ResourceHelper.Get<SimpleNavigationHyperRefActionEditor>("TypeLabel.Text");
			TypeList.ItemsSource = Enum.GetValues(typeof(SimpleNavigationType));
		}
	}
}

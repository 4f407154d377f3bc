using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.FetchDataHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.FetchDataHyperRefActionViewModel"/>) as data context; the
	/// check box sets FetchDataForAllPages.
	/// </summary>
	public partial class FetchDataHyperRefActionEditor
	{
		public FetchDataHyperRefActionEditor()
		{
			InitializeComponent();

			AllPagesBox.Content = ResourceHelper.Get<FetchDataHyperRefActionEditor>("AllPagesBox.Text");
		}
	}
}

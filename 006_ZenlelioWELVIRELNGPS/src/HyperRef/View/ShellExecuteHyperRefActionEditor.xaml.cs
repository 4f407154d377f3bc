using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.ShellExecuteHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.ShellExecuteHyperRefActionViewModel"/>) as data context;
	/// it binds the application and its arguments.
	/// </summary>
	public partial class ShellExecuteHyperRefActionEditor
	{
		public ShellExecuteHyperRefActionEditor()
		{
			InitializeComponent();

			ApplicationLabel.Text = ResourceHelper.Get<ShellExecuteHyperRefActionEditor>("ApplicationLabel.Text");
			ArgumentsLabel.Text = ResourceHelper.Get<ShellExecuteHyperRefActionEditor>("ArgumentsLabel.Text");
		}
	}
}

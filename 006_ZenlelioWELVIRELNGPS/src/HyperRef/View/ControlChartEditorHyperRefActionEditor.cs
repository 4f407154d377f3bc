using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.ControlChartEditorHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model as data context. Its layout is not part of the project, so the view is
	/// left plain.
	/// </summary>
	public class ControlChartEditorHyperRefActionEditor : UserControl
	{
	}
}

using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	/// <summary>
	/// The view of a tooltip, shown by <see cref="WpfTooltipDialog"/> in its content border with the
	/// tooltip's view model (Element.Tooltips.TooltipViewModel) as data context. Its layout is not part
	/// of the project, so the view is left plain.
	/// </summary>
	public class TooltipView : UserControl
	{
	}
}

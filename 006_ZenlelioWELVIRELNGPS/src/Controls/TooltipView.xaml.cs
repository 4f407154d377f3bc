using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	/// <summary>
	/// The view of a tooltip, shown by <see cref="WpfTooltipDialog"/> in its content border with the
	/// tooltip's view model (Element.Tooltips.TooltipViewModel) as data context: the title, then the
	/// visible entries (lines, groups with their lines, tables and controls).
	/// </summary>
	public partial class TooltipView : UserControl
	{
		public TooltipView()
		{
			InitializeComponent();
		}
	}
}

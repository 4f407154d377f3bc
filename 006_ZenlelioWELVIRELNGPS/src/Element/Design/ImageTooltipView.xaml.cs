/*
 * Tooltip control from XAML markup; preparing it for pinning collapses its control panel and
 * recomputes layout at once.
 */
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
	public partial class ImageTooltipView : ITooltipControl
	{
		public ImageTooltipView() : base()
		{
			InitializeComponent();
		}

        public void PrepareForPinning()
        {
            ControlPanel.Visibility = System.Windows.Visibility.Collapsed;
            // Collapsed frees the panel's space, and UpdateLayout applies the new arrangement
            // synchronously rather than on a later layout pass.
            InvalidateArrange();
            UpdateLayout();
        }
    }
}

using System.Windows;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    /// <summary>
    /// Interaction logic for PageNavigationPreviewControl.xaml
    /// </summary>
    public partial class PageNavigationPreviewControl
    {
        /// <summary>
        /// Builds a preview made of a page image and a caption. When img is null, only the text is
        /// shown.
        /// </summary>
        public PageNavigationPreviewControl(MemoryEfficientImage img, string text)
        {
            InitializeComponent();
            PageText.Text = text;
            if (img != null)
            {
                PagePreviewImage.Source = img.GetImageSource(UnitSize.Empty, ReportRenderOptions.Display);
                // Only the longer side is fixed at 400, and the other dimension is left to layout.
                // For example, a landscape image gets Width 400.
                if (PagePreviewImage.Source.Width > PagePreviewImage.Source.Height)
                    PagePreviewImage.Width = 400;
                else
                    PagePreviewImage.Height = 400;
            }
        }
    }
}

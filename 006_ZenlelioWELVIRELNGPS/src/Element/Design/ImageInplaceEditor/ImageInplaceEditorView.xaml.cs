/*
 * Code-behind that starts its view model's initialization once the view is loaded, so CAD editor
 * setup waits until the view is in the visual tree.
 */
using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element.Design.ImageInplaceEditor
{
    /// <summary>
    /// Interaction logic for ImageInplaceEditorView.xaml
    /// </summary>
    public partial class ImageInplaceEditorView
    {
        public ImageInplaceEditorView()
        {
            InitializeComponent();
            Loaded += ImageInplaceEditorView_Loaded;
        }

        private void ImageInplaceEditorView_Loaded(object sender, RoutedEventArgs e)
        {
            // With a null or other DataContext the load does nothing; WPF can raise Loaded again
            // if the view is re-added.
            if (!(DataContext is ImageInplaceEditorViewModel vm))
            {
                return;
            }

            vm.Initialize();
        }
    }
}

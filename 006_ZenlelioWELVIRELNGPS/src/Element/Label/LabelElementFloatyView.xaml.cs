/*
 * Label floaty view code-behind that loads its XAML and stores its view model as the layout root's
 * data context.
 */
using Zenlelio.WELVIREL.NGPS.Element.Design;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// Interaction logic for LabelElementFloatyView.xaml
    /// </summary>
    public partial class LabelElementFloatyView
    {
        public LabelElementFloatyView()
        {
			this.InitializeComponent();
        }

        public override FloatyBaseViewModel ViewModel
        {
	        // Yields null when the data context holds any other FloatyBaseViewModel subtype.
	        get => LayoutRoot.DataContext as LabelElementFloatyViewModel;
			set
			{
				LayoutRoot.DataContext = value;
				FloatyContext = value;
			}
        }
    }
}

/*
 * Code-behind for a XAML resource dictionary, whose constructor loads the markup.
 */
using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.DataTemplates
{
	public partial class SegmentSelectionPropertyTemplate : ResourceDictionary
	{
		public SegmentSelectionPropertyTemplate()
		{
			InitializeComponent();
		}
	}
}

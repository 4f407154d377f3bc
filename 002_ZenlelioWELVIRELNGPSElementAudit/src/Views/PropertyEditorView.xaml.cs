using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Views
{
	/// <summary>
	/// Editor of one footnote property in the patchwork tooltip; its data context is a
	/// <see cref="ViewModels.PropertyEditorViewModel"/>.
	/// </summary>
	public partial class PropertyEditorView : UserControl
	{
		public PropertyEditorView()
		{
			InitializeComponent();
		}
	}
}

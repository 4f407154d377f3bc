using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Views
{
	/// <summary>
	/// Editing window of the additional patchwork columns, named by the property grid's
	/// <see cref="Property.ViewModels.AdditionalAuditPatchWorkPropertyListPropertyViewModel"/>.
	/// </summary>
	public partial class AdditionalAuditPatchWorkPropertyWindow : Window
	{
		public AdditionalAuditPatchWorkPropertyWindow()
		{
			InitializeComponent();
		}
	}
}

using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views
{
	/// <summary>
	/// View of a <see cref="Viewmodels.FilterConditionViewModel"/>, which its host sets as the data context: the
	/// attribute of the condition and its value (a date for date attributes). The view model writes both into its
	/// condition, which the host reads.
	/// </summary>
	public partial class FilterConditionView : UserControl
	{
		public FilterConditionView()
		{
			InitializeComponent();
		}
	}
}

using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views
{
	/// <summary>
	/// View of a <see cref="Viewmodels.FilterConditionViewModel"/>, which its host sets as the data context. The first
	/// commit holds no layout for it, so it stays blank.
	/// </summary>
	public class FilterConditionView : UserControl
	{
	}
}
